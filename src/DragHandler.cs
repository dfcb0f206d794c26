using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drags a hand tile. It drags only while this handler is enabled and disableDrag is off. A tile
/// that no field takes goes back to its place. A tile placed on a field counts down the
/// "tileDelay" seconds and then plays the turn (GameCtrl2.TakeTurn); picking it up again before
/// that, or after a refused turn has returned it to the hand, cancels the move and frees the hand.
/// </summary>
public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public static GameObject itemBeingDragged;
    public bool disableDrag;

    private Transform startParent;
    private Vector3 startPosition;
    private CtrlField placedOn;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enabled || disableDrag)
        {
            return;
        }
        if (placedOn != null)
        {
            CancelMove();
        }
        startParent = transform.parent;
        startPosition = transform.localPosition;
        itemBeingDragged = gameObject;

        // Tour: picking up the first tile moves on to slide 10, which waits for the drop.
        if (GameCtrl2.Get.thisGame.isDemo && GameIntroCtrl.Get.whatSlide == 9)
        {
            GameIntroCtrl.Get.SlideCtrl(false);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (itemBeingDragged == gameObject)
        {
            transform.position = eventData.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (itemBeingDragged != gameObject)
        {
            return;
        }
        itemBeingDragged = null;
        // Not taken by a field: back where it came from.
        if (transform.parent == startParent)
        {
            transform.localPosition = startPosition;
        }
    }

    /// <summary>
    /// Called by CtrlField.OnDrop for a legal drop.
    /// </summary>
    public void PlaceOn(CtrlField field)
    {
        CtrlTile tile = GetComponent<CtrlTile>();
        placedOn = field;
        transform.SetParent(field.transform);
        transform.localPosition = new Vector3(0, 0, 0);

        GameCtrl2.Get.pickedField = field.gameObject;
        GameCtrl2.Get.isThief = tile.color == "t";
        GameCtrl2.Get.isJoker = tile.color == "j";
        // The hand stays held while the move is pending.
        GameCtrl2.Get.inventoryReleased = false;

        // Tour: slide 10 shows the count-down and binds the tile to the field.
        if (GameCtrl2.Get.thisGame.isDemo && GameIntroCtrl.Get.whatSlide == 10)
        {
            GameIntroCtrl.Get.currTile = gameObject;
            GameIntroCtrl.Get.SlideCtrl(false);
        }
        else
        {
            field.childTile = gameObject;
            tile.thisValue.enabled = false;
            tile.countDown.SetActive(true);
        }
        StartCoroutine("CountDown", PlayerPrefs.GetInt("tileDelay"));
    }

    private IEnumerator CountDown(int seconds)
    {
        for (int s = seconds; s > 0; s--)
        {
            GetComponent<CtrlTile>().countDown.GetComponent<Text>().text = s.ToString();
            yield return new WaitForSeconds(1f);
        }
        GameCtrl2.Get.TakeTurn();
    }

    private void CancelMove()
    {
        StopCoroutine("CountDown");
        CtrlTile tile = GetComponent<CtrlTile>();
        placedOn.childTile = null;
        placedOn = null;
        transform.SetParent(startParent);
        transform.localPosition = new Vector3(0, 0, 0);
        tile.thisValue.enabled = true;
        tile.countDown.SetActive(false);

        GameCtrl2.Get.pickedField = null;
        GameCtrl2.Get.isThief = false;
        GameCtrl2.Get.isJoker = false;
        GameCtrl2.Get.inventoryReleased = true;
    }
}
