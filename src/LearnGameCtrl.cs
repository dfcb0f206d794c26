/*
 * When enabled, fills the title and subtitle with the upper-cased how_to_play texts from
 * LangCtrl.TEXT.
 */
using UnityEngine;
using UnityEngine.UI;

public class LearnGameCtrl : MonoBehaviour
{
    public Text title;
    public Text subtitle;

    void OnEnable()
    {
        title.text = LangCtrl.TEXT["how_to_play"].ToUpper();
        subtitle.text = LangCtrl.TEXT["how_to_play_sub"].ToUpper();
    }
}
