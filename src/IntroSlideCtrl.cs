/*
 * While enabled, loops a staggered fade-in of aniObjects. Each object fades in over one second,
 * one second after the previous one. Then all fade out together and the cycle restarts without the
 * initial two-second wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IntroSlideCtrl : MonoBehaviour
{
    public List<GameObject> aniObjects = new List<GameObject>();

    void OnEnable()
    {
        foreach(GameObject ani in aniObjects){
            ani.SetActive(false);
        }

        ShowAnimation(true);
    }

    private void ShowAnimation(bool starting){

        float delay = 0;

        if(starting){
            delay = 2;
        }

        for(int i = 0; i < aniObjects.Count; i++){
            aniObjects[i].GetComponent<CanvasGroup>().alpha = 0;
            aniObjects[i].SetActive(true);
            LeanTween.alphaCanvas(aniObjects[i].GetComponent<CanvasGroup>(), 1, 1).setDelay(delay);
            delay += 1f;
            if(i == (aniObjects.Count - 1)){
                // Example with three objects: fade-ins start at 2, 3 and 4 s and delay ends at 5,
                // so the fade-out starts at 6 s. With an empty list no coroutine starts and
                // nothing repeats.
                StartCoroutine(ResetAnimation(delay));
            }
        }
    }

    IEnumerator ResetAnimation(float delay)
    {
        yield return new WaitForSeconds(delay + 1f);
        for(int i = 0; i < aniObjects.Count; i++){
            LeanTween.alphaCanvas(aniObjects[i].GetComponent<CanvasGroup>(), 0, 1);
        }

        yield return new WaitForSeconds(1f);
        ShowAnimation(false);
    }


}
