/*
 * When enabled, calls ShowSpinner(false) on the SpinnerCtrl of introSpinner.
 */
using UnityEngine;

public class IntroSpinnerCtrl : MonoBehaviour
{
    public GameObject introSpinner;

    void OnEnable()
    {
            introSpinner.GetComponent<SpinnerCtrl>().ShowSpinner(false);
    }

}
