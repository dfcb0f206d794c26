/*
 * Boots the app. Start launches a connection check, sets input, frame-rate and platform options,
 * loads the language, and writes default PlayerPrefs values for any key not yet stored. The
 * check's result either switches the GSStart object on, or switches it off and shows a connection
 * popup. Each frame, Update applies the target frame rate and turns the static flags letsBadge and
 * adminLogout, raised elsewhere, into a badge popup or a logout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using UnityEngine.Networking;


public class Init : MonoBehaviour
{
    public static Init Get;
    public static bool isDebugging = true;


    public static bool isX = false;
    public static bool hasLoaded = false;

    public bool resetDayAdd = false;

    public string whatBadge = null;
    public int badgeCount;
    /// <summary>
    /// Update polls this flag. Set whatBadge before raising it, because the popup reads whatBadge
    /// when the flag is seen.
    /// </summary>
    public static bool letsBadge = false;

    public static bool isConnected = false;
    
    /// <summary>
    /// Update applies this frame rate, so a change made at runtime takes effect on the next frame.
    /// </summary>
    public int target = 30;

    public GameObject welcomeBackground;
    public GameObject splashScreen;
    public GameObject GSStart;
    // The address the connection check asks; the host points it at a file on this machine.
    public string connCheckUrl = "http://www.google.com";

    void Awake(){
        Get = this;
    }




    public void ConnCheck(bool startup)
    {   
        StartCoroutine(DoConnCheck(connCheckUrl, startup));
    }

    /// <summary>
    /// Waits for the request to finish. Any downloaded bytes count as online and zero bytes as
    /// offline, so exactly one of the two branches runs.
    /// </summary>
    private IEnumerator DoConnCheck(string url, bool startup){

        WWW www = new WWW(url);
        yield return www;

        if(www.isDone && (www.bytesDownloaded > 0) ){
            isConnected = true;
            GSStart.SetActive(true);
        }
        if(www.isDone && (www.bytesDownloaded == 0) ){
            isConnected = false;
            GSStart.SetActive(false);
            LeanTween.alphaCanvas(WelcomeCtrl.Get.splashFader.GetComponent<CanvasGroup>(), 0, 0.3f);

            PopUp popData = new PopUp();
            popData.id = "noConn";
            popData.type = "action";
            popData.headline = LangCtrl.TEXT["connection_issue"].ToUpper();
            popData.content = LangCtrl.TEXT["connection_issue_info"].ToUpper();
            popData.buttons = new string[] {LangCtrl.TEXT["close"].ToUpper()};

            PopupCtrl.Get.OpenPop(popData);
        }

    }

    void Start()
    {
        // This runs as a coroutine, so the rest of Start finishes before the check has an answer.
        ConnCheck(true);

        Input.multiTouchEnabled = false;

        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes"); 

        APICtrl.Get.os = "System";

        APICtrl.Get.os = "Android";        

        welcomeBackground.SetActive(true);
        splashScreen.SetActive(true);

        LangCtrl.Get.GetLanguage();

        // With vSync off, the targetFrameRate that Update sets from target controls the frame
        // rate.
        QualitySettings.vSyncCount = 0;

        APICtrl.Get.InitialScreenSetup();

        // Each default is written only when its key is missing, so values saved in earlier
        // sessions are kept.
        if(!PlayerPrefs.HasKey("tileDelay")){
            PlayerPrefs.SetInt("tileDelay", 3);
        }

        if(!PlayerPrefs.HasKey("adCount")){
            PlayerPrefs.SetInt("adCount", 0);
        }

        if(!PlayerPrefs.HasKey("dailyEnabled")){
            PlayerPrefs.SetInt("dailyEnabled", 0);
        }
        if(!PlayerPrefs.HasKey("introduction")){
            PlayerPrefs.SetInt("introduction", 0);
        }
        if(!PlayerPrefs.HasKey("easyConsecutiveCount")){
            PlayerPrefs.SetInt("easyConsecutiveCount", 0);
        }
        if(!PlayerPrefs.HasKey("mediumConsecutiveCount")){
            PlayerPrefs.SetInt("mediumConsecutiveCount", 0);
        }
        if(!PlayerPrefs.HasKey("hardConsecutiveCount")){
            PlayerPrefs.SetInt("hardConsecutiveCount", 0);
        }
        if(!PlayerPrefs.HasKey("easyConsecutive")){
            PlayerPrefs.SetInt("easyConsecutive", 0);
        }
        if(!PlayerPrefs.HasKey("mediumConsecutive")){
            PlayerPrefs.SetInt("mediumConsecutive", 0);
        }
        if(!PlayerPrefs.HasKey("hardConsecutive")){
            PlayerPrefs.SetInt("hardConsecutive", 0);
        }
        if(!PlayerPrefs.HasKey("dayAd")){
            PlayerPrefs.SetString("dayAd", "0");
        }
        if(!PlayerPrefs.HasKey("doublePop")){
            PlayerPrefs.SetString("doublePop", "0");
        }
        if(!PlayerPrefs.HasKey("triplePop")){
            PlayerPrefs.SetString("triplePop", "0");
        }
        if(!PlayerPrefs.HasKey("winsAndReview")){
            PlayerPrefs.SetInt("winsAndReview", 0);
        }
        if(!PlayerPrefs.HasKey("fbAndVIP")){
            PlayerPrefs.SetInt("fbAndVIP", 0);
        }
        if(!PlayerPrefs.HasKey("fullRegistered")){
            PlayerPrefs.SetInt("fullRegistered", 0);
        }



        if(!PlayerPrefs.HasKey("sfx")){
            PlayerPrefs.SetInt("sfx", 1);
        }

        if(resetDayAdd && Application.isEditor){
        }
    }

    void DoStart(){

    }
    
    void Update () {
        if(target != Application.targetFrameRate)
            Application.targetFrameRate = target;

        if(letsBadge){
            // The flag is cleared before the popup opens, so each raise produces exactly one
            // popup.
            letsBadge = false;

            PopUp popData = new PopUp();
            popData.id = "badge-" + whatBadge;

            popData.type = "badgeWon";
            popData.headline = LangCtrl.TEXT["congratulation"].ToUpper();
            popData.content = "Comeback";
            popData.badgeName = whatBadge;
            popData.buttons = new string[] {LangCtrl.TEXT["share_achivement"]};


            PopupCtrl.Get.OpenPop(popData);


        }

        // The flag is cleared before LogOut, so each request logs out once.
        if(APICtrl.Get.adminLogout){
            APICtrl.Get.adminLogout = false;
            APICtrl.Get.LogOut();

        }

	}




    /// <summary>
    /// Writes only when both the global isDebugging switch and the caller's isActive flag are true.
    /// </summary>
    public static void Log(string debugText, bool isActive){
        if(isDebugging && isActive){
            Debug.Log("INIT DEBUG:\n" + debugText);
        }
    }


}
