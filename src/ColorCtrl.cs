/*
 * Keeps one shared palette. Awake stores the instance in Get, and other code reads colours through
 * it, as CtrlField does when it gives a stolen brick lightgrey.
 */
using UnityEngine;

/// <summary>
/// The game's palette. green, red, blue, yellow and lightgrey match LangCtrl's colour strings.
/// </summary>
public class ColorCtrl : MonoBehaviour {

	public static ColorCtrl Get;

	/// <summary>
	/// Each channel is a byte value divided by 255f, which gives Unity's Color the 0 to 1 range it
	/// expects; alpha stays at its default of 1.
	/// </summary>
	public Color green = new Color(0x5F / 255f, 0xC7 / 255f, 0x5F / 255f);
	public Color red = new Color(0xF9 / 255f, 0x77 / 255f, 0x77 / 255f);
	public Color blue = new Color(0x47 / 255f, 0x95 / 255f, 0x95 / 255f);
	public Color yellow = new Color(0xF9 / 255f, 0xB2 / 255f, 0x77 / 255f);
	public Color lightgrey = new Color(0xAB / 255f, 0xAB / 255f, 0xAB / 255f);
	public Color grey = new Color(0x80 / 255f, 0x80 / 255f, 0x80 / 255f);
	public Color darkGrey = new Color(0x4A / 255f, 0x4A / 255f, 0x4A / 255f);
	public Color darkRed = new Color(0xC6 / 255f, 0x4B / 255f, 0x4B / 255f);
	public Color white = new Color(1f, 1f, 1f);

	void Awake () {
		Get = this;
	}
}
