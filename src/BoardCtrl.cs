using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the board and the hand of the open game. GameCtrl2.PublishBoard fills the board with
/// fields from fieldPrefab and the hand slots with tiles from tilePrefab; this class lays out the
/// square board and makes one hand slot per tile of the player.
/// </summary>
public class BoardCtrl : MonoBehaviour
{
    public static BoardCtrl Get;

    public GameObject boardContainer;
    public GameObject boardGridHolder;
    public GameObject inventoryContainer;
    public GameObject inventoryGridHolder;
    public GameObject fieldPrefab;
    public GameObject tilePrefab;
    public float invGridSize;

    // Inventory slots first, then board field i at allFields[inventoryFields.Count + i].
    public List<GameObject> allFields = new List<GameObject>();
    public List<GameObject> boardFields = new List<GameObject>();
    public List<GameObject> inventoryFields = new List<GameObject>();

    // Labels of the game screen; GameCtrl2.OpenGame fills them from LangCtrl.TEXT.
    public List<Text> textFields = new List<Text>();
    public List<string> textSnippets = new List<string>();

    void Awake()
    {
        Get = this;
    }

    /// <summary>
    /// The board is a square as wide as its container, ten fields a row; PublishBoard puts the
    /// fields in.
    /// </summary>
    public void CreateBoardGrid()
    {
        float width = boardContainer.GetComponent<RectTransform>().rect.width;
        boardGridHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(width, width);
    }

    /// <summary>
    /// One empty slot per hand tile; GameCtrl2.GenerateTile puts the tiles in. A tile is the
    /// container's width over one more than the hand's count, which leaves room between them.
    /// </summary>
    public void CreateInventoryGrid()
    {
        int count = GameCtrl2.Get.thisGame.playerTiles.Count;
        invGridSize = inventoryContainer.GetComponent<RectTransform>().rect.width / (count + 1);

        for (int i = 0; i < count; i++)
        {
            GameObject slot = new GameObject("InvField" + i);
            slot.transform.SetParent(inventoryGridHolder.transform);
            inventoryFields.Add(slot);
        }
    }
}
