/*
 * Plays sound effects through one shared AudioSource, reached via the static Get reference set in
 * Awake. Each public method fires a single clip with PlayOneShot, so clips overlap instead of
 * cutting each other off. ThiefMove and PlayerMove first wait a given number of seconds in a
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class AudioCtrl : MonoBehaviour {
	
	public static AudioCtrl Get;
	
	public AudioSource fx;
	
	public AudioClip click;
	public AudioClip invite;
	
	public AudioClip thief;
	public AudioClip move;
	public AudioClip combi;
	public AudioClip moveMade;
	
	public AudioClip posInGamePop;
	public AudioClip negInGamePop;
	public AudioClip gameWon;
	public AudioClip gameLost;
	
	public AudioClip infoPop;
	
	void Awake () {
		Get = this;
	}
	
	public void BtnClick () {
		fx.PlayOneShot(click);
	}
	
	public void PopInfo (AudioClip thisFX) {
		fx.PlayOneShot(thisFX);
	}
	
	public void YourTurn () {
		fx.PlayOneShot(moveMade);
	}
	
	public void InviteNotification () {
		fx.PlayOneShot(invite);
	}
	
	/// <summary>
	/// The delay is in scaled seconds; if this object is deactivated before the wait ends, the
	/// coroutine stops and the clip never plays.
	/// </summary>
	public void ThiefMove(float delay) {
		StartCoroutine( doThiefMove(delay) );
	}
	
	
	public void CombiMove(){
		fx.PlayOneShot(combi);
	}
	
	public void PopPositiveInGame(){
		fx.PlayOneShot(posInGamePop);
	}
	
	public void PopNegativeInGame(){
		fx.PlayOneShot(negInGamePop);
	}
	
	public void PopGameWon(){
		fx.PlayOneShot(gameWon);
	}
	
	public void PopGameLost(){
		fx.PlayOneShot(gameLost);
	}
	
	private IEnumerator doThiefMove(float delay) {
		yield return new WaitForSeconds (delay);
		fx.PlayOneShot(thief);
	} 
	
	public void PlayerMove(float delay) {
		StartCoroutine( doPlayerMove(delay) );
	}
	
	private IEnumerator doPlayerMove(float delay) {
		yield return new WaitForSeconds (delay);
		fx.PlayOneShot(move);
	} 
	
}
