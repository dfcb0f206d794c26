/*
 * Loads UI strings from JSON text assets in Resources/Lang into static dictionaries: TEXT for the
 * player's language and OPPTEXT for a second language requested separately. GetLanguage fills the
 * supported list, reads the device locale and passes it to ChangeLanguage. ChangeLanguage loads
 * English for any unsupported code, turns markup markers into rich-text tags and relabels a fixed
 * set of Text fields. UserChangeLang also stores and sends the chosen code and swaps the profile
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api;
using Newtonsoft.Json;
using UnityEngine.UI;

public class LangCtrl : MonoBehaviour
{

    public static LangCtrl Get;
    public static string language;
    public static Dictionary<string, string> TEXT = new Dictionary<string, string>();
    public static Dictionary<string, string> OPPTEXT = new Dictionary<string, string>();
    public static string currLang = "";
    public static string currFlag = "";
    public static string currCountry = "";
    private TextAsset file;
    /// <summary>
    /// Only GetLanguage fills this list, so until it runs every code falls back to en.
    /// </summary>
    public List<string> langs = new List<string>();

    public string greenCol = "#5FC75F";
    public string redCol = "#F97777";
    public string blueCol = "#479595";
    public string yellowCol = "#F9B277";
    public string lightCol = "#ABABAB";

    public Text txtToday;
    public Text txtWeek;
    public Text txtMonth;
    public Text txtYear;
    public Text frontad1;
    public Text frontad2;
    public Text frontad3;
    public Text frontad4;
    public Text newgame;



    void Awake(){
        Get = this;
    }

    void Start()
    {
        file = new TextAsset();
    }

    public void GetLanguage ()
	{
        langs.Clear();

        langs.Add("en");
        langs.Add("da");
        langs.Add("nl");

        currLang = "en";

        currLang = PreciseLocale.GetLanguage();
        currCountry = PreciseLocale.GetRegion();

        // An empty locale result falls back to en for the language and QQ for the country.
        if(currLang == string.Empty){
            currLang = "en";
        }
        if(currCountry == string.Empty){
            currCountry = "QQ";
        }


        ChangeLanguage(currLang, string.Empty, false);

    }

    public void ChangeLanguage(string whatLang, string whatFlag, bool choosen){

        currLang = whatLang;

        // Only the file choice falls back; currLang keeps the requested code even when English is
        // loaded.
        if(langs.Contains(currLang)){
            language = currLang;
            file = Resources.Load ("Lang/" + currLang) as TextAsset;
        }else{
            language = "en";
            file = Resources.Load ("Lang/en") as TextAsset;
        }


        string text = file.text;
        // Each pattern removes one adjacent space along with its marker, so '§_BOLDSTART_§ Hi
        // §_BOLDEND_§' becomes '<b>Hi</b>'.
        text = text.Replace(" §_COLEND_§", "</color>");
        text = text.Replace("§_BOLDSTART_§ ", "<b>");
        text = text.Replace(" §_BOLDEND_§", "</b>");
        text = text.Replace("§_ITALICSTART_§ ", "<i>");
        text = text.Replace(" §_ITALICEND_§", "</i>");
        text = text.Replace("§_BREAK_§ ", "\n");

        // Any failure is swallowed. If parsing fails, TEXT keeps its previous strings; if a key or
        // label is missing, the labels after it stay unchanged.
        try{
            TEXT = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);


            txtToday.text = TEXT["today"];
            txtWeek.text = TEXT["this_week"];
            txtMonth.text = TEXT["this_month"];
            txtYear.text = TEXT["this_year"];
            frontad1.text = TEXT["frontad_tripple"].ToUpper();
            frontad2.text = TEXT["frontad_loose_ads"].ToUpper();
            frontad3.text = TEXT["frontad_click"].ToUpper();
            frontad4.text = TEXT["frontad_learn"].ToUpper();
            newgame.text = TEXT["start_new_game"].ToUpper();


        }catch(System.Exception){}
    }


    public void UserChangeLang(string ulang){
        ChangeLanguage(ulang, string.Empty, true);

        if(currFlag != null){
            // The raw code is stored and sent even when it is unsupported and English is shown.
            DBData.Get.player.language = ulang;
            DBData.Get.DataRequest("updateLanguage", ulang);
            MenuCtrl.Get.profileMenu.GetComponent<ProfileCtrl>().langFlag.texture = Resources.Load ("LangFlags/" + DBData.Get.player.language) as Texture;

        }   
    }

    public void GetOppLanguage(string whatLang){

        string oppLang = whatLang;
        // Cleared first, so a failed parse leaves OPPTEXT empty and the count log prints 0.
        OPPTEXT.Clear();

        if(langs.Contains(oppLang)){
            // The static language field is overwritten here too, so after this call it names this
            // second language.
            language = oppLang;
            file = Resources.Load ("Lang/" + oppLang) as TextAsset;
        }else{
            language = "en";
            file = Resources.Load ("Lang/en") as TextAsset;
        }

        string text = file.text;
        text = text.Replace(" §_COLEND_§", "</color>");
        text = text.Replace("§_BOLDSTART_§ ", "<b>");
        text = text.Replace(" §_BOLDEND_§", "</b>");
        text = text.Replace("§_ITALICSTART_§ ", "<i>");
        text = text.Replace(" §_ITALICEND_§", "</i>");
        text = text.Replace("§_BREAK_§ ", "\n");

        try{
            OPPTEXT = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
        }catch(System.Exception){}

        print("OPPLANG COUNT (" + whatLang + "): " + OPPTEXT.Count);


    }



}
