/*
 * Waits for the GameSparks connection to report it is available and then, once per run, shows the
 * welcome fader at full opacity and asks DBData for the settings and the user record. The static
 * Init.hasLoaded flag keeps later availability events from sending the requests again.
 */
using UnityEngine;
using GameSparks.Core;

public class GSStart : MonoBehaviour
{

    void OnEnable() {
        GS.GameSparksAvailable += HandleGameSparksAvailable;      
	}

	void OnDisable()  {
        GS.GameSparksAvailable -= HandleGameSparksAvailable;      
	}


	void HandleGameSparksAvailable (bool GSOK) {

        if(GSOK && !Init.hasLoaded){
            
            WelcomeCtrl.Get.fader.SetActive(true);
            WelcomeCtrl.Get.fader.GetComponent<CanvasGroup>().alpha = 1;

 
            userGet userget = new userGet();
            userget.newplayer = false;
            string userJson = JsonUtility.ToJson(userget);


            // Set before the requests, so an availability event that arrives later does not send
            // them again.
            Init.hasLoaded = true;
            DBData.Get.DataRequest("getSettings", null);
            DBData.Get.DataRequest("getUser", userJson);
        }
	}

}

[System.Serializable]
public class userGet{
    public bool newplayer;
}
