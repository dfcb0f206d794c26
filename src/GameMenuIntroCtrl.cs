/*
 * Walks the player through the game menu one highlighted button at a time. StartListmenuIntro dims
 * the board, the inventory and every menu button, shows slide 0, and records the intro in
 * PlayerPrefs and through a "gameMenuIntro" profile update. Each SlideCtrl(false) call then fades
 * out the previous slide, shows the next one and raises one button to full alpha while dimming the
 * one before. The call after step 5 restores buttons, board, inventory and info panel, and
 * SkipIntro does the same from any step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameMenuIntroCtrl : MonoBehaviour{

	/// <summary>
	/// Static handle assigned in Awake; the last instance to wake is the one it points to.
	/// </summary>
	public static GameMenuIntroCtrl Get;
	public List<GameObject> slides = new List<GameObject>();
	public List<GameObject> buttons = new List<GameObject>();
	/// <summary>
	/// Starts at 0, becomes 1 after the startup call, and rises by one on every later call.
	/// SlideCtrl and SkipIntro index slides and buttons relative to it.
	/// </summary>
	public int whatSlide;
	public GameObject board,inventory,icon,introText,buttonHolder,infoHolder,skipBtn,nextBtn,nextText,doneText;

	void Awake(){
		Get = this;
	}

	public void StartListmenuIntro(){
		SlideCtrl(true);
		PlayerPrefs.SetInt("introduction",3);
		profileUpdate pro = new profileUpdate();
		pro.action = "gameMenuIntro";
		string json = JsonUtility.ToJson(pro);
		DBData.Get.DataRequest("updateProfile",json);
	}

	public void SlideCtrl(bool startup){
		if(startup){
			LeanTween.alphaCanvas(board.GetComponent<CanvasGroup>(),0f,1f).setDelay(1.5f);
			LeanTween.alphaCanvas(inventory.GetComponent<CanvasGroup>(),0f,1f).setDelay(1.5f);
			slides[0].GetComponent<CanvasGroup>().alpha = 0;
			slides[0].SetActive(true);
			LeanTween.alphaCanvas(slides[0].GetComponent<CanvasGroup>(),1f,1f).setDelay(2.5f);
			// Buttons dim to 0.3 and their Button components are disabled. An entry without a
			// Button is only dimmed, which is why the lookup is checked first.
			for(int i=0; i<buttons.Count; i++){
				LeanTween.alphaCanvas(buttons[i].GetComponent<CanvasGroup>(),0.3f,1f).setDelay(2.5f);
				if(buttons[i].GetComponent<Button>()){
					buttons[i].GetComponent<Button>().enabled = false;
				}
			}
			whatSlide++;
		}
		else{
			// Step 1 leaves slide 0 visible, fades out the icon and intro text, and moves the
			// button holder up to local y 125.
			if(whatSlide == 1){
				LeanTween.alphaCanvas(icon.GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
				LeanTween.alphaCanvas(introText.GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
				LeanTween.moveLocalY(buttonHolder,125,0.5f).setEase(LeanTweenType.easeOutBounce).setDelay(0.7f);
				slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
				slides[whatSlide].SetActive(true);
				LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
			}
			else if (whatSlide<6){
				// Step 2 hides the info panel and moves the buttons back to y -125. At steps 3 to
				// 5, the button raised by the previous step is dimmed again.
				if(whatSlide == 2){
					LeanTween.alphaCanvas(infoHolder.GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
					LeanTween.moveLocalY(buttonHolder,-125,0.5f).setEase(LeanTweenType.easeOutBounce).setDelay(0.7f);
				}
				else{
					LeanTween.alphaCanvas(buttons[whatSlide-3].GetComponent<CanvasGroup>(),0.3f,1f).setDelay(0f);
				}
				// The previous slide's 1-second fade is paired with a 1f argument to
				// APICtrl.DisableObject, the same length as the fade.
				LeanTween.alphaCanvas(slides[whatSlide-1].GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
				APICtrl.Get.DisableObject(1f,slides[whatSlide-1]);
				slides[whatSlide].GetComponent<CanvasGroup>().alpha = 0;
				slides[whatSlide].SetActive(true);
				LeanTween.alphaCanvas(slides[whatSlide].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
				// Worked example: step 2 raises buttons[0]; step 3 dims buttons[0] and raises
				// buttons[1]; step 5 dims buttons[2] and raises buttons[3].
				LeanTween.alphaCanvas(buttons[whatSlide-2].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
				
				// At step 5 the skip button fades away, the next button slides to x 0, and its
				// label changes from the next text to the done text.
				if(whatSlide == 5){
					LeanTween.alphaCanvas(skipBtn.GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
					APICtrl.Get.DisableObject(1f,skipBtn);
					LeanTween.moveLocalX(nextBtn,0,0.5f).setEase(LeanTweenType.easeOutBounce).setDelay(0.5f);
					LeanTween.alphaCanvas(nextText.GetComponent<CanvasGroup>(),0f,0.2f).setDelay(0.5f);
					APICtrl.Get.DisableObject(1f,nextText);
					LeanTween.alphaCanvas(doneText.GetComponent<CanvasGroup>(),1f,0.2f).setDelay(0.5f);
				}
			}
			else{
				// From step 6 on, the tutorial ends. Slide 0 and the last shown slide fade out,
				// and the buttons, info panel, board and inventory return to full alpha with their
				// buttons re-enabled.
				LeanTween.alphaCanvas(slides[0].GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
				APICtrl.Get.DisableObject(1f,slides[0]);
				LeanTween.alphaCanvas(slides[whatSlide-1].GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
				APICtrl.Get.DisableObject(1f,slides[whatSlide-1]);
				for(int i=0; i<buttons.Count; i++){
					LeanTween.alphaCanvas(buttons[i].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
					if(buttons[i].GetComponent<Button>()){
						buttons[i].GetComponent<Button>().enabled = true;
					}
				}
				LeanTween.alphaCanvas(infoHolder.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
				LeanTween.alphaCanvas(board.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
				LeanTween.alphaCanvas(inventory.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
			}
			whatSlide++;
		}
	}

	public void SkipIntro(){
		// Skipped after the first step, the buttons move back down as step two moves them.
		if(whatSlide == 2){
			LeanTween.moveLocalY(buttonHolder,-125,0.5f).setEase(LeanTweenType.easeOutBounce);
		}
		LeanTween.alphaCanvas(slides[whatSlide-1].GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
		LeanTween.alphaCanvas(slides[0].GetComponent<CanvasGroup>(),0f,1f).setDelay(0f);
		APICtrl.Get.DisableObject(1f,slides[0]);
		for(int i=0; i<buttons.Count; i++){
			LeanTween.alphaCanvas(buttons[i].GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
			if(buttons[i].GetComponent<Button>()){
				buttons[i].GetComponent<Button>().enabled = true;
			}
		}
		// All slides fade after a 1-second delay, but only those with index below 7 are passed to
		// DisableObject.
		for(int i=0; i<slides.Count;i++){
			LeanTween.alphaCanvas(slides[i].GetComponent<CanvasGroup>(),0f,1f).setDelay(1f);
			if(i<7){
				APICtrl.Get.DisableObject(1f,slides[i]);
			}
		}
		LeanTween.alphaCanvas(infoHolder.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
		LeanTween.alphaCanvas(board.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
		LeanTween.alphaCanvas(inventory.GetComponent<CanvasGroup>(),1f,1f).setDelay(1f);
	}

}
