using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One board field (the field prefab). A hand tile dropped on it is placed when the drop is legal:
/// on the player's turn in an open game with the hand released, a colour tile on a free field
/// (owner "0") of its colour and number, a joker (j) on any free field, a thief (t) on an unlocked
/// field of the opponent; never on a 13.
/// </summary>
public class CtrlField : MonoBehaviour, IDropHandler
{
    public Image thisValue;
    public GameObject thisColor;
    public GameObject oNumber;
    public GameObject oStar;
    public GameObject oBrick;
    public GameObject oLocked;
    public GameObject childTile;
    public int number;
    public string color = string.Empty;
    public int placement;
    public string owner = string.Empty;
    public bool isLocked;
    public bool isTaken;

    public void OnDrop(PointerEventData eventData)
    {
        if (DragHandler.itemBeingDragged == null)
        {
            return;
        }
        if (Accepts(DragHandler.itemBeingDragged.GetComponent<CtrlTile>()))
        {
            DragHandler.itemBeingDragged.GetComponent<DragHandler>().PlaceOn(this);
        }
    }

    public bool Accepts(CtrlTile tile)
    {
        Game game = GameCtrl2.Get.thisGame;
        if (game.whosTurn != GameCtrl2.Get.player || game.status != "open" || !GameCtrl2.Get.inventoryReleased)
        {
            return false;
        }
        if (tile.color == "t")
        {
            return owner == GameCtrl2.Get.opponent && !isLocked;
        }
        if (owner != "0" || number == 13)
        {
            return false;
        }
        return tile.color == "j" || (tile.color == color && tile.number == number.ToString());
    }

    //OPPONENT'S LAST MOVE: the colour shrinks away and the brick pops in
    public void AnimateOppTurn()
    {
        AudioCtrl.Get.PlayerMove(0f);
        LeanTween.scale(thisColor, new Vector3(0, 0, 0), 0.3f).setEase(LeanTweenType.easeInBack);
        oBrick.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        LeanTween.scale(oBrick, new Vector3(1, 1, 1), 0.3f).setDelay(0.3f).setEase(LeanTweenType.easeOutBack);
    }

    //OPPONENT'S THIEF: the player's brick shrinks and comes back in the opponent's colour
    public void AnimateThiefTurn()
    {
        AudioCtrl.Get.ThiefMove(0f);
        StartCoroutine(DoThiefTurn());
    }

    private IEnumerator DoThiefTurn()
    {
        LeanTween.scale(oBrick, new Vector3(0, 0, 0), 0.3f).setEase(LeanTweenType.easeInBack);
        yield return new WaitForSeconds(0.3f);
        oBrick.GetComponent<Image>().color = ColorCtrl.Get.lightgrey;
        LeanTween.scale(oBrick, new Vector3(1, 1, 1), 0.3f).setEase(LeanTweenType.easeOutBack);
    }
}
