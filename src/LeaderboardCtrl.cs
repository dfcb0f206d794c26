/*
 * Drives the leaderboard screen. It requests boards from DBData using JSON built from
 * ParamWhatBoard, fills a grid with one entry per LeadBoard in theList, and animates a set of menu
 * objects over a dimmed background. GetLeaderboard opens the screen on the global weekly board.
 * LetsGetleaderboard and ChangeType re-request with a new period or type, keeping the other value
 * in the period and type fields. menuOpen holds the menu toggle state, and isChangingType lets a
 * type change re-request without toggling the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Responses;

[System.Serializable]
public class ParamWhatBoard
{
    public string boardType;
    public string boardPeriod;
    public string headline;
}

[System.Serializable]
public class ParamWhatBoardPop
{
    public string boardType;
    public string boardPeriod;
    public string headline;
}

public class LeaderboardCtrl : MonoBehaviour
{
    public static LeaderboardCtrl Get;

    public GameObject leadItem;
    public GameObject leadGrid;
    public GameObject leadObject;
    public GameObject winItem;
    public GameObject winGrid;

    public GameObject leadDim;

    public Text headLine;
    public Text subText;

    public List<LeadBoard> theList = new List<LeadBoard>();
    public List<GameObject> menu = new List<GameObject>();

    public bool leadPop = false;

    public List<string> allBoards = new List<string>();

    public string dayBoard = "";
    public string weekBoard = "";
    public string monthBoard = "";

    public bool achievePop = false;

    private bool isChangingType = false;

    private bool menuOpen = false;

    public string period = "";
    public string type = "";


    void Awake(){
        Get = this;
    }


    public void GetLeaderboard(){
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("IsTrue", "true");
        AFCtrl.MultiEvent("view_ranking", eventValues);

        
        // Emptied so that PublishBoard, which reads theList, holds no entries from an earlier
        // board.
        theList.Clear();

        ParamWhatBoard boardRequest = new ParamWhatBoard();
        boardRequest.boardPeriod = "week";
        boardRequest.boardType = "global";
        boardRequest.headline = "DAY";

        type = "global";
        period = "week";

        string json = JsonUtility.ToJson(boardRequest);
        MenuCtrl.Get.OpenMenu(leadItem);
        DBData.Get.DataRequest("getleaderboard", json);

    }

    public void PublishBoard(string bType, string bPeriod){

        foreach(LeadBoard oneBest in theList){
            GameObject theItem = Instantiate(leadObject);
            theItem.name = "lead";
            // SetParent keeps the world transform by default, so the local scale is reset to 1
            // afterwards to fit the grid.
            theItem.transform.SetParent(leadGrid.transform);
            theItem.transform.localScale = new Vector3(1, 1, 1);

            theItem.GetComponent<CtlrLeadEntry>().playerName.text = oneBest.playerName;
            theItem.GetComponent<CtlrLeadEntry>().placement.text = oneBest.rank;
            theItem.GetComponent<CtlrLeadEntry>().subText.text = "Points: " + oneBest.score;

            // Each entry requests its own profile picture and passes the entry's image holder and
            // mask in the request.
            ParamImageGet imageRequest = new ParamImageGet();
            imageRequest.playerId = oneBest.playerId;
            imageRequest.imgHolder = theItem.GetComponent<CtlrLeadEntry>().profileImg;
            imageRequest.imgMask = theItem.GetComponent<CtlrLeadEntry>().playerImageMask;
            imageRequest.gamePic = false;


            string json = JsonUtility.ToJson(imageRequest);
            DBData.Get.DataRequest("getPlayerImage", json);

        }

    }

    public void ChangeType(string type){
        this.type = type;
        // Makes LetsGetleaderboard re-request with the stored period without toggling the menu;
        // LetsGetleaderboard clears the flag.
        isChangingType = true;
        LetsGetleaderboard(period);
    }

    public void LetsGetleaderboard(string period){
        AudioCtrl.Get.BtnClick();
        this.period = period;

        ParamWhatBoard boardRequest = new ParamWhatBoard();
        boardRequest.boardPeriod = period;
        boardRequest.boardType = Get.type;

        // Choosing a period toggles the menu, which closes it if it was open.
        if(!isChangingType){
            OpenMenu();
        }
        isChangingType = false;

        string json = JsonUtility.ToJson(boardRequest);

        DBData.Get.DataRequest("getleaderboard", json);

    }

    public void OpenMenu(){
        float delay = 0;

        // Opening fades the dim to 70 percent over 0.5 s and scales each menu object from 0 to 1
        // over 0.3 s, each starting 0.1 s after the previous one.
        if(!menuOpen){
            menuOpen = true;

            delay = 0;
            leadDim.GetComponent<CanvasGroup>().alpha = 0;
            leadDim.SetActive(true);
            LeanTween.alphaCanvas(leadDim.GetComponent<CanvasGroup>(), 0.7f, 0.5f);


            foreach(GameObject oneObject in menu){
                if(oneObject.GetComponent<Button>()){
                    oneObject.GetComponent<Button>().enabled = true;
                }

                oneObject.SetActive(false);
                oneObject.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);

                LeanTween.scale(oneObject, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBounce);

                oneObject.SetActive(true);


                delay += 0.1f;
            }

        }else{

            menuOpen = false;

            delay = 0.0f;
            LeanTween.alphaCanvas(leadDim.GetComponent<CanvasGroup>(), 0f, 0.5f);
            // The dim is disabled at 0.6 s, after its 0.5 s fade has ended.
            APICtrl.Get.DisableObject(0.6f, leadDim);

            // Closing handles only menu[3] down to menu[0], so menu needs at least four entries.
            // menu[3] shrinks first, and menu[0] shrinks last, from 0.3 to 0.6 s.
            for(int i = 3; i >= 0; i--){
                GameObject oneObject = menu[i];
                LeanTween.scale(oneObject, new Vector3(0, 0, 0), 0.3f).setDelay(delay).setEase(LeanTweenType.easeInBounce);
                // Disabled 0.1 s after its own staggered shrink is done.
                APICtrl.Get.DisableObject(0.4f + delay, oneObject);

                delay += 0.1f;
            }
        }



    }
}
