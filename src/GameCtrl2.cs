/*
 * Runs the in-game screen of a two-player tile board game. OpenGame sets buttons and texts from
 * the Game record in thisGame, then calls PublishBoard, which destroys and rebuilds every board
 * field and inventory tile and staggers their scale-in animations. The opponent's latest move, a
 * thief move or a combi is replayed through coroutines (ShowLastMove, ShowThiefMove,
 * AnimateCombi), which then re-enable the footer buttons, unlock inventory dragging and may raise
 * the won or lost popup. TakeTurn sends the picked field either to AI.Get.AITakeTurn or to the
 * data manager. ShakeBoard shuffles the free board fields in place. The shared state is thisGame,
 * fieldObjects (read by board placement), invTiles, isShaken, wAni and the two popup flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A scene MonoBehaviour reached through the static Get field. Callers must assign thisGame before
/// OpenGame, and the BoardCtrl, APICtrl, DBData, PopupCtrl and ColorCtrl singletons must already
/// exist.
/// </summary>
public class GameCtrl2 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to whichever instance woke last. This class also calls itself through it, as in
    /// GameCtrl2.Get.UnLockInventory.
    /// </summary>
    public static GameCtrl2 Get;

    /// <summary>
    /// The game record that every method reads and some write: hasShaken, status, runningPoints,
    /// boardFields and the placements sent with a turn.
    /// </summary>
    public Game thisGame;
    /// <summary>
    /// RefreshBoard passes the game to AI.Get.Save only while this is true and the game is an AI
    /// game.
    /// </summary>
    public bool saveAI = true;
    /// <summary>
    /// The board field the player dropped a tile on. TakeTurn reads its CtrlField.placement to find
    /// the matching entry in fieldObjects.
    /// </summary>
    public GameObject pickedField;
    public GameObject newTileText;
    public GameObject infoBarHolder;
    public GameObject infoBar;
    public GameObject bonusObj;
    public GameObject shakeBtn;
    public GameObject refreshBtn;
    public GameObject footer;
    public GameObject menuBtn;
    public GameObject shopBtn;
    public GameObject pointsHolder;
    public GameObject disbaledPointTxt;
    public Text bonusTxt;
    /// <summary>
    /// Menu items scaled in by PublishBoard. Index 3 carries the CanvasGroup pulsed by the chat
    /// hint and is never shown in AI games; index 5 is never shown in non-AI games.
    /// </summary>
    public List<GameObject> menuObjects = new List<GameObject>();
    /// <summary>
    /// Board field objects appended in placement order by PublishBoard. AnimateCombi, TakeTurn,
    /// RefreshBoard and the shake methods treat a list index as a board placement.
    /// </summary>
    public List<GameObject> fieldObjects = new List<GameObject>();
    /// <summary>
    /// Inventory tile objects. Non-new tiles are appended in generation order; a new tile replaces
    /// the entry at its slot.
    /// </summary>
    public List<GameObject> invTiles = new List<GameObject>();
    public List<FieldCheck> playableFields = new List<FieldCheck>();
    /// <summary>
    /// Footer buttons read by index in doEnableBtns: 0, 3 and 4 follow only the enable flag, 1 is
    /// refresh and 2 is shake.
    /// </summary>
    public List<GameObject> footerBtns = new List<GameObject>();
    /// <summary>
    /// LeanTween ids of the looping chat-hint pulses, so a loop can be cancelled by its id.
    /// </summary>
    public List<int> chatLeans = new List<int>();
    /// <summary>
    /// Copied into GameSend by TakeTurn together with isJoker; this file never sets either one.
    /// </summary>
    public bool isThief = false;
    public bool isJoker = false;
    /// <summary>
    /// True when the current publish found more than one combi tile in an open game. ShowOppShake
    /// reuses it when it starts the replay itself.
    /// </summary>
    public bool gotCombi;
    /// <summary>
    /// Local shake toggle, separate from thisGame.isShaken. PublishBoard uses it to choose
    /// tempBoardFields over boardFields, it suppresses the replay until ShowOppShake runs, and
    /// TakeTurn sends it as the shake flag.
    /// </summary>
    public bool isShaken;
    /// <summary>
    /// Set true once the opponent's move has been replayed, or when no move is pending, just before
    /// inventory drag handlers are re-enabled.
    /// </summary>
    public bool inventoryReleased;
    /// <summary>
    /// The id matched against field owners and whosTurn: the literal "pl" in AI games, otherwise
    /// the logged-in user id.
    /// </summary>
    public string player;
    public string opponent;
    /// <summary>
    /// Running animation delay in seconds. Board fields add 0.01 each and inventory tiles 0.1 each,
    /// so items appear one after another.
    /// </summary>
    private float wAni = 0f;
    /// <summary>
    /// Popup flags read by AnimateCombi and cleared by ShowWonLostPop once their popup has opened.
    /// </summary>
    private bool gameLostPop = false;
    private bool gameWonPop = false;
    public Text runningPoints;
    public Text lockedPoints;
    public Text infoTitle;
    /// <summary>
    /// A new list holding the fields drawn by the last PublishBoard, taken from boardFields or
    /// tempBoardFields.
    /// </summary>
    public List<BoardField> bFields = new List<BoardField>();
    /// <summary>
    /// Rebuilt by CheckTileReplacement: one Tile per free board field whose number is not 13.
    /// </summary>
    public List<Tile> tempBoard = new List<Tile>();
    public Tile testTile = new Tile();
    /// <summary>
    /// Working lists of ShakeBoard, cleared at the start of each shake. emptyFields and
    /// emptyFieldsSpaces grow in step, so their counts match.
    /// </summary>
    public List<BoardField> emptyFields = new List<BoardField>();
    public List<int> emptyFieldsSpaces = new List<int>();
    public List<BoardField> boardListShaken = new List<BoardField>();
    public List<GameObject> shakeableTiles = new List<GameObject>();
    public List<int> fieldPlaces = new List<int>();

    protected void Awake()
    {
        Get = this;
    }

    //CREATE GAME GRID
    public void OpenGame()
    {
        // Cleared here and set again only when a replay finishes, or when newTilePlacement shows
        // there is no move to replay.
        inventoryReleased = false;
        APICtrl.Get.inistitialReady = false;
        // The info bar stays at zero scale until OpenInfoBar sizes it and scales it in after the
        // board animation.
        this.infoBarHolder.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        APICtrl.Get.insideGame = true;
        // Both grids have to exist before PublishBoard, which fills boardGridHolder and the
        // children of inventoryFields.
        BoardCtrl.Get.CreateBoardGrid();
        BoardCtrl.Get.CreateInventoryGrid();
        //FORCE AI PLAYER

        if (thisGame.isAI)
        {

            // AI games use the fixed id "pl" for ownership checks, and that same id is later
            // passed to AI.Get.AITakeTurn. The points display is swapped for a localized notice.
            this.player = "pl";

            this.pointsHolder.SetActive(false);
            this.disbaledPointTxt.SetActive(true);
            this.disbaledPointTxt.GetComponent<Text>().text = LangCtrl.TEXT["points_disabled"].ToUpper();
        }
        else
        {
            this.player = DBData.Get.player.userId;

            this.pointsHolder.SetActive(true);
            this.disbaledPointTxt.SetActive(false);
        }

        this.opponent = this.thisGame.oppId;
        // Restores full opacity on the menu item whose CanvasGroup the chat hint ping-pongs, in
        // case an earlier pulse left it faded.
        this.menuObjects[3].GetComponent<CanvasGroup>().alpha = 1;
        // isShaken must start false, because PublishBoard flips it on every call while the game
        // reports a shake.
        this.isShaken = false;

        // Refresh and shake can be used only on the player's turn while no winner is set. Shake
        // also needs hasShaken to be false, which allows one shake per game.
        if (this.thisGame.whosTurn == this.player && this.thisGame.winner == string.Empty)
        {
            this.SetBtnState(refreshBtn, true, ColorCtrl.Get.grey);

            //SET SHAKE STATES
            if (this.thisGame.hasShaken)
            {
                this.SetBtnState(shakeBtn, false, ColorCtrl.Get.lightgrey);
            }
            else
            {
                this.SetBtnState(shakeBtn, true, ColorCtrl.Get.green);
            }
        }
        else
        {
            this.SetBtnState(refreshBtn, false, ColorCtrl.Get.lightgrey);
            this.SetBtnState(shakeBtn, false, ColorCtrl.Get.lightgrey);
        }

        // Marks a loss whose popup has not yet been shown: the game is still open, the opponent is
        // the winner and the turn is back with this player. AnimateCombi checks this flag and
        // schedules ShowWonLostPop.
        if (this.thisGame.status == "open" && this.thisGame.winner == this.thisGame.oppId && this.thisGame.whosTurn == this.player)
        {
            this.gameLostPop = true;
        }
        else
        {
            this.gameLostPop = false;
        }

        //RUNNING POINTS
        if (this.thisGame.winner == string.Empty)
        {
            if (this.thisGame.whosTurn == this.player)
            {
                this.infoTitle.text = LangCtrl.TEXT["your_turn"].Replace("§_USERNAME_§", this.thisGame.oppName).ToUpper();
            }
            else
            {
                this.infoTitle.text = LangCtrl.TEXT["waiting_turn"].Replace("§_USERNAME_§", this.thisGame.oppName).ToUpper();
            }
        }
        else if (this.thisGame.winner == this.player)
        {
            this.infoTitle.text = LangCtrl.TEXT["you_won_game"].Replace("§_USERNAME_§", this.thisGame.oppName).ToUpper();
        }
        else
        {
            this.infoTitle.text = LangCtrl.TEXT["you_lost_game"].Replace("§_USERNAME_§", this.thisGame.oppName).ToUpper();
        }

        // When the player must wait, or the game is closed, the footer buttons are enabled at
        // once. On the player's own turn they stay off until the replay coroutines call
        // EnableBtns.
        if(this.thisGame.whosTurn != this.player || this.thisGame.status == "closed"){
            this.EnableBtns(0,true);
        }

        //UPDATE TEXTS
        for (int i = 0; i < BoardCtrl.Get.textFields.Count; i++)
        {
            // textFields and textSnippets are paired by index, so textSnippets needs at least as
            // many entries. Only the next, skip and done labels are uppercased; every text has
            // "§_BREAK_§ " (with its trailing space) turned into a newline.
            if(BoardCtrl.Get.textSnippets[i] == "next" || BoardCtrl.Get.textSnippets[i] == "skip" || BoardCtrl.Get.textSnippets[i] == "done")
            {
                BoardCtrl.Get.textFields[i].text = LangCtrl.TEXT[BoardCtrl.Get.textSnippets[i]].Replace("§_BREAK_§ ", "\n").ToUpper();
            }
            else
            {
                BoardCtrl.Get.textFields[i].text = LangCtrl.TEXT[BoardCtrl.Get.textSnippets[i]].Replace("§_BREAK_§ ", "\n");
            }
        }

        this.PublishBoard();
    }

    /// <summary>
    /// Changes interactable and tweens the color over one second only when the state actually
    /// changes. A call that repeats the current state does nothing, so it does not recolor either;
    /// for example, SetBtnState(shakeBtn, true, green) on an already interactable button keeps its
    /// old color.
    /// </summary>
    public void SetBtnState(GameObject btn, bool activate, Color whatColor){
        if(activate){
            if (!btn.GetComponent<Button>().interactable)
            {
                btn.GetComponent<Button>().interactable = true;
                LeanTween.color(btn.GetComponent<RectTransform>(), whatColor, 1);
            }
        } else {
            if (btn.GetComponent<Button>().interactable) {
                btn.GetComponent<Button>().interactable = false;
                LeanTween.color(btn.GetComponent<RectTransform>(), whatColor, 1);
            }
        }
    }

    //CREATE BOARD
    public void PublishBoard()
    {

        // Reset first, so a combi only counts when the record still shows one.
        this.gotCombi = false;

        // Every child of the board grid and of each inventory field is gathered and destroyed, so
        // the board and inventory are rebuilt from scratch on each call. Unity's Destroy takes
        // effect at the end of the frame, not immediately.
        List<GameObject> gridList = new List<GameObject>();
        foreach (Transform child in BoardCtrl.Get.boardGridHolder.transform)
        {
            gridList.Add(child.gameObject);
        }

        foreach (GameObject invField in BoardCtrl.Get.inventoryFields)
        {
            foreach (Transform child in invField.transform)
            {
                gridList.Add(child.gameObject);
            }
        }

        gridList.ForEach(child => Destroy(child));

        // Restarting the delay makes the stagger begin again from zero on each publish.
        this.wAni = 0f;

        // A closed game shows 0 running points whatever the record holds.
        if(this.thisGame.status == "open"){
            this.runningPoints.text = this.thisGame.runningPoints.ToString();
        } else {
            this.runningPoints.text = "0";
        }

        this.lockedPoints.text = this.thisGame.lockedPoints.ToString();

        //UPDATE RUNNING POINTS WITH COMBI
        if (this.thisGame.combiTiles.Count > 1 && this.thisGame.status == "open")
        {
            this.gotCombi = true;
            if (this.thisGame.whosTurn == this.player)
            {
                if (this.thisGame.firstCombi)
                {
                    this.runningPoints.text = (this.thisGame.runningPoints + 25).ToString();
                }
                else
                {
                    this.runningPoints.text = (this.thisGame.runningPoints + 10).ToString();
                }
            }
        }

        // allFields lists the inventory fields first, and each board field object is appended in
        // the loop below.
        BoardCtrl.Get.allFields.Clear();
        BoardCtrl.Get.allFields.AddRange(BoardCtrl.Get.inventoryFields);

        //SET SHAKE STATE
        if (this.thisGame.isShaken && this.thisGame.whosTurn == this.player)
        {
            if(!this.isShaken){
                this.isShaken = true;
            } else {
                this.isShaken = false;
            }
        } else {
            this.isShaken = false;
        }


        List<GameObject> newPersFields = new List<GameObject>();

        //SET WITH SHAKE BOARD
        if(this.thisGame.isShaken && this.thisGame.whosTurn == this.player){
            if(!this.isShaken){
                // A copied list, so reassigning entries in bFields leaves thisGame's lists
                // unchanged.
                this.bFields = new List<BoardField>(this.thisGame.boardFields);
            } else {
                this.bFields = new List<BoardField>(this.thisGame.tempBoardFields);
            }
        } else {
            this.bFields = new List<BoardField>(this.thisGame.boardFields);
        }

        //FILL GRID WITH BOARDFIELDS
        for (int i = 0; i < this.bFields.Count; i++)
        {

            BoardField thisField = this.bFields[i];
            // Each field starts at zero scale, named "Field" plus its index, and is scaled in by
            // LoadBoardAni. Its placement equals its index i.
            GameObject gridObj = Instantiate(BoardCtrl.Get.fieldPrefab);
            gridObj.name = "Field" + i;
            gridObj.transform.SetParent(BoardCtrl.Get.boardGridHolder.transform);
            gridObj.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);

            // The number picks the sprite at Resources path "Tiles/<number>".
            gridObj.GetComponent<CtrlField>().thisValue.overrideSprite = Resources.Load<Sprite>("Tiles/" + thisField.number);
            gridObj.GetComponent<CtrlField>().number = thisField.number;
            gridObj.GetComponent<CtrlField>().color = thisField.color;
            gridObj.GetComponent<CtrlField>().placement = i;
            gridObj.GetComponent<CtrlField>().owner = thisField.owner;
            gridObj.GetComponent<CtrlField>().isLocked = thisField.locked;

            // Color codes g, b, y and r tint the field. Code q turns it white and replaces the
            // number with a star. Any other code keeps the prefab color.
            if(thisField.color == "g"){
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.green;
            }
            else if(thisField.color == "b"){
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.blue;            
            }
            else if(thisField.color == "y"){
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.yellow;
            }
            else if(thisField.color == "r"){
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.red;
            }
            else if(thisField.color == "q"){
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.white;
                gridObj.GetComponent<CtrlField>().oNumber.SetActive(false);
                gridObj.GetComponent<CtrlField>().oStar.SetActive(true);
            }

            // The player's own fields show a grey brick instead of their color, plus a white lock
            // when locked.
            if (gridObj.GetComponent<CtrlField>().owner == this.player)
            {
                gridObj.GetComponent<CtrlField>().thisColor.SetActive(false);
                gridObj.GetComponent<CtrlField>().isTaken = true;
                gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.grey;
                gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);

                if (gridObj.GetComponent<CtrlField>().isLocked)
                {
                    gridObj.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.white;
                    gridObj.GetComponent<CtrlField>().oLocked.SetActive(true);
                }

            }

            // Opponent fields. While the game is open, the newest opponent placement is replayed
            // and the rest are drawn as taken. In a closed game everything is drawn final.
            if(gridObj.GetComponent<CtrlField>().owner == this.opponent) {

                if (this.thisGame.status == "open")
                {

                    // OPPONENTS LAST MOVE
                    if (i == this.thisGame.newTilePlacement)
                    {
                        // A thief move is drawn as a taken grey brick right away, before its
                        // animation plays.
                        if (this.thisGame.isThief)
                        {
                            gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.grey;
                            gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);
                            gridObj.GetComponent<CtrlField>().thisColor.SetActive(false);
                            gridObj.GetComponent<CtrlField>().isTaken = true;
                            if(!this.isShaken){this.StartCoroutine(this.ShowThiefMove(gridObj, this.gotCombi, this.thisGame.combiTiles, 3));}

                        } else {
                            if(!this.isShaken){this.StartCoroutine(this.ShowLastMove(gridObj, this.gotCombi, this.thisGame.combiTiles, 3));}
                        }
                    }
                    else
                    {
                        // TAKEN
                        gridObj.GetComponent<CtrlField>().thisColor.SetActive(false);
                        gridObj.GetComponent<CtrlField>().isTaken = true;

                        // A number 13 field inside the combi gets no brick here, because
                        // AnimateCombi's AnimateStarToTile reveals it. Other opponent fields get a
                        // light grey brick, and a grey lock only when they are locked and outside
                        // the combi, since combi members receive their lock from LockedAnimate.
                        if(!(gridObj.GetComponent<CtrlField>().number == 13 && this.thisGame.combiTiles.Contains(i)))
                        {
                            gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.lightgrey;
                            gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);


                            if (gridObj.GetComponent<CtrlField>().isLocked && !this.thisGame.combiTiles.Contains(i))
                            {
                                gridObj.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.grey;
                                gridObj.GetComponent<CtrlField>().oLocked.SetActive(true);
                            }
                        }

                    }

                }
                else
                {
                    // In a closed game nothing will be replayed, so every opponent field is
                    // bricked immediately and shows a lock when locked or part of the combi.
                    gridObj.GetComponent<CtrlField>().thisColor.SetActive(false);
                    gridObj.GetComponent<CtrlField>().isTaken = true;
                    gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.lightgrey;
                    gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);

                    if (gridObj.GetComponent<CtrlField>().isLocked || this.thisGame.combiTiles.Contains(i))
                    {
                        gridObj.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.grey;
                        gridObj.GetComponent<CtrlField>().oLocked.SetActive(true);
                    }
                }
            }

            // The same object goes into allFields, fieldObjects and the appearance list below.
            BoardCtrl.Get.allFields.Add(gridObj);
            this.fieldObjects.Add(gridObj);
            newPersFields.Add(gridObj);

            //UNLOCK INVENTORY
            if(this.thisGame.newTilePlacement > 500){
                this.inventoryReleased = true;
                Get.UnLockInventory(false, true, 0);
            }
        }

        //SHUFFLE ORDER of APPEARANCE
        for (int t = 0; t < newPersFields.Count; t++)
        {
            GameObject tmp = newPersFields[t];
            int r = UnityEngine.Random.Range(t, newPersFields.Count);
            newPersFields[t] = newPersFields[r];
            newPersFields[r] = tmp;
        }

        //CYCLE THROUGH SHUFFLED LIST AND SHOW ANI IN ORDER
        foreach (GameObject fieldObj in newPersFields)
        {
            // Each field appears 0.01 seconds after the previous one. With 25 fields, the last
            // starts scaling at 0.25 seconds.
            this.wAni += 0.01f;
            StartCoroutine(LoadBoardAni(fieldObj, this.wAni));
        }

        //ANIMATE INTERFACE
        if (!this.thisGame.isDemo)
        {
            // The menu starts 0.7 seconds after the last board field. The value is taken before
            // PrepareInventory adds its 0.1-second steps to wAni.
            float delay = this.wAni + 0.7f;
            this.PrepareInventory();

            int k = 0;

            //YOUR TURN
            foreach (GameObject btn in this.menuObjects)
            {

                // Every menu item is hidden and shrunk, then the chosen items are scaled in 0.1
                // seconds apart.
                btn.SetActive(false);
                btn.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);

                // In AI games index 3 is always skipped. A guest (empty user id) sees items above
                // 0 and loses menuBtn; a logged-in player sees items 0 to 4 and loses shopBtn.
                // With six items, a guest gets 1, 2, 4 and 5, and a logged-in player gets 0, 1, 2
                // and 4.
                if (this.thisGame.isAI)
                {
                    //HIDE SHOP && MENU if IN GUIDE
                    if (k != 3)
                    {
                        if (DBData.Get.player.userId == string.Empty && k > 0)
                        {
                            this.menuBtn.SetActive(false);
                            LeanTween.scale(btn, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
                            btn.SetActive(true);
                            delay += 0.1f;
                        }
                        else
                        if (DBData.Get.player.userId != string.Empty && k < 5)
                        {
                            this.shopBtn.SetActive(false);
                            LeanTween.scale(btn, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
                            btn.SetActive(true);
                            delay += 0.1f;
                        }
                    }


                }
                else
                {
                    // Non-AI games show every item except index 5, each 0.1 seconds after the
                    // previous.
                    if (k != 5)
                    {
                        LeanTween.scale(btn, new Vector3(1, 1, 1), 0.3f).setDelay(delay).setEase(LeanTweenType.easeOutBack);
                        btn.SetActive(true);
                        delay += 0.1f;
                    }
                }
                k += 1;

            }
            // The info bar opens after the last menu item has started scaling.
            StartCoroutine(this.OpenInfoBar(delay));

            //CHAT HINT
            if (this.thisGame.hasMessage)
            {
                // The ping-pong loop runs until it is cancelled by the id kept in chatLeans.
                this.chatLeans.Add(LeanTween.alphaCanvas(this.menuObjects[3].GetComponent<CanvasGroup>(), 0f, 1f).setLoopPingPong().id);
            }
        }
    }

    //INVENTORY
    public void PrepareInventory(){
        // One tile per entry in playerTiles, placed at the inventory slot with the same index.
        // When switchTile is set for slot i, that slot first gets a tile built from the switch
        // fields with doSwitch on, and ShowSwitch later turns it into playerTiles[i].
        for (int i = 0; i < this.thisGame.playerTiles.Count; i++){
            if(this.thisGame.switchTile && this.thisGame.switchPlacement == i){
                Tile switchTile = new Tile();
                switchTile.id = this.thisGame.switchID;
                switchTile.color = this.thisGame.switchColor;
                switchTile.number = this.thisGame.switchNumber;
                GenerateTile(i, switchTile, false, this.wAni, true);
            } else {
                GenerateTile(i, this.thisGame.playerTiles[i], false, this.wAni, false);
            }
        }

        // In demo games, each inventory tile's guide arrow fades in, starting at two seconds and
        // 0.1 seconds apart.
        if(this.thisGame.isDemo){
            float delay = 2f;
            foreach (GameObject inventory in this.invTiles)
            {
                inventory.GetComponent<CtrlTile>().arrow.SetActive(true);
                LeanTween.alphaCanvas(inventory.GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(), 1, 1f).setDelay(delay);
                delay += 0.1f;
            }
        }
    }

    private IEnumerator OpenInfoBar(float delay)
    {
        // The multiplier badge appears only for bonus values above 1; for example, bonus 3 shows
        // "X3".
        if (DBData.Get.player.bonus > 1)
        {
            this.bonusTxt.text = "X" + DBData.Get.player.bonus;
            this.bonusObj.SetActive(true);
        }
        else
        {
            this.bonusObj.SetActive(false);
        }

        yield return new WaitForSeconds(delay);
        //INFOBAR
        float infoBarheight = APICtrl.Get.adsController.GetComponent<RectTransform>().rect.height - (BoardCtrl.Get.boardContainer.GetComponent<RectTransform>().rect.height + BoardCtrl.Get.inventoryContainer.GetComponent<RectTransform>().rect.height + 145f);

        this.infoBarHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(APICtrl.Get.mainCanvas.GetComponent<RectTransform>().rect.width, infoBarheight);
        // The bar matches the board grid's width. A height delta of 0 leaves its height to its
        // anchors.
        this.infoBar.GetComponent<RectTransform>().sizeDelta = new Vector2(BoardCtrl.Get.boardGridHolder.GetComponent<RectTransform>().rect.width, 0);

        this.infoBarHolder.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        LeanTween.scale(this.infoBarHolder, new Vector3(1, 1, 1), 0.3f).setEase(LeanTweenType.easeOutBack);
        this.infoBarHolder.SetActive(true);

        // The menu intro is shown once. Logged-in players are gated by player.gameMenuIntro,
        // guests by the PlayerPrefs key "introduction" being below 3, and both paths then store 3.
        // PlayerPrefs.GetInt returns 0 for a missing key, so a guest with no stored value sees the
        // intro.
        if(DBData.Get.player.userId != string.Empty){
            if(!DBData.Get.player.gameMenuIntro){
                PlayerPrefs.SetInt("introduction", 3);
                DBData.Get.player.gameMenuIntro = true;
                GameMenuIntroCtrl.Get.StartListmenuIntro();
            }
        } else {
            if(PlayerPrefs.GetInt("introduction") < 3){ 
                PlayerPrefs.SetInt("introduction", 3);
                GameMenuIntroCtrl.Get.StartListmenuIntro();
            }
        }

        // When PublishBoard left the local shake flag set, the shake replay starts one second
        // after the bar opens. ShowOppShake then schedules the last-move replay itself.
        if (this.isShaken)
        {
            print("SHOWSHAKE 1");
            this.ShowOppShake(1f);
        }
    }

    /// <summary>
    /// After the delay, the field plays its opponent animation and is marked as the opponent's,
    /// with a light grey brick. One second later, a combi hands control to AnimateCombi, which
    /// enables the buttons and may unlock the inventory; otherwise this coroutine does that itself.
    /// </summary>
    private IEnumerator ShowLastMove(GameObject gridObj, bool gotCombi, List<int> combiTilesList, float delay)
    {
        yield return new WaitForSeconds(delay);
        gridObj.GetComponent<CtrlField>().AnimateOppTurn();
        gridObj.GetComponent<CtrlField>().isTaken = true;
        gridObj.GetComponent<CtrlField>().owner = this.thisGame.oppId;
        gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.lightgrey;
        gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);

        yield return new WaitForSeconds(1f);
        if (gotCombi)
        {
            this.AnimateCombi(this.opponent, combiTilesList, 0);
        }
        else
        {
            this.inventoryReleased = true;
            this.UnLockInventory(false, true, 0);
            this.EnableBtns(0, true);
            // The object can be destroyed during the waits, for example by another PublishBoard.
            // Unity's == null reports destroyed objects as null.
            if (gridObj != null)
            {
                if (gridObj.GetComponent<CtrlField>().isLocked)
                {
                    gridObj.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.grey;
                    gridObj.GetComponent<CtrlField>().oLocked.SetActive(true);
                }

                // Only the plain-move path checks whether any player tile has become unplayable.
                // The combi path reaches the same check through UnlockInvDelay, but only when the
                // opponent has not reached two combis.
                this.CheckTileReplacement();
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine so callers such as AnimateCombi can delay enabling until their
    /// animations finish.
    /// </summary>
    public void EnableBtns(float delay, bool isEnable){
        StartCoroutine(this.doEnableBtns(delay, isEnable));
    }

    /// <summary>
    /// This toggles the Button component's enabled flag, which is separate from the interactable
    /// flag set by SetBtnState; a button responds only when both allow it. Disabling turns off
    /// every footer button, while enabling always turns on 0, 3 and 4.
    /// </summary>
    private IEnumerator doEnableBtns(float delay, bool isEnable){
        yield return new WaitForSeconds(delay);
        if(isEnable) {
            this.footerBtns[0].GetComponent<Button>().enabled = true;
            this.footerBtns[3].GetComponent<Button>().enabled = true;
            this.footerBtns[4].GetComponent<Button>().enabled = true;

            //shake
            if(this.thisGame.whosTurn == this.player) {
                // On the player's turn with a winner set, only shake is switched off and refresh
                // keeps its previous enabled state.
                if(this.thisGame.winner == string.Empty){
                    //refresh
                    this.footerBtns[1].GetComponent<Button>().enabled = true;

                    //shake
                    if (this.thisGame.hasShaken) {
                        this.footerBtns[2].GetComponent<Button>().enabled = false;
                    } else {
                        this.footerBtns[2].GetComponent<Button>().enabled = true;
                    }
                } else {
                    //game is won
                    this.footerBtns[2].GetComponent<Button>().enabled = false;
                }
            
            } else {
                // it's oppenents turn
                this.footerBtns[1].GetComponent<Button>().enabled = false;
                this.footerBtns[2].GetComponent<Button>().enabled = false;
            }


        } else {
            foreach (GameObject btn in this.footerBtns)
            {
                btn.GetComponent<Button>().enabled = false;
            }
        }
    }

    public void CheckTileReplacement()
    {

        // Free board fields are those with owner "0" and a number other than 13. Null entries are
        // skipped.
        this.tempBoard.Clear();

        //CREATE TEMP BOARD
        for (int i = 0; i < this.thisGame.boardFields.Count; i++)
        {
            if (this.thisGame.boardFields.Count != 0)
            {
                if(this.thisGame.boardFields[i] != null){
                    BoardField thisField = this.thisGame.boardFields[i];
                    if (thisField.owner == "0" && thisField.number != 13)
                    {
                        // The board number is converted with int.ToString, so the string
                        // comparison below only matches tile numbers written in that same form.
                        Tile newTile = new Tile { color = thisField.color, number = thisField.number.ToString() };
                        this.tempBoard.Add(newTile);
                    }
                }
            }
        }

        //COMPARE PLAYERS NEW TILES
        for (int i = 0; i < this.thisGame.playerTiles.Count; i++)
        {
            // Every player tile except colors t and j must match a free board field on both number
            // and color. Each tile without a match opens its own replacement popup, with aType set
            // to its inventory slot. For example, tile r/"7" against free fields r8 and b7 has no
            // match.
            if (this.thisGame.playerTiles[i].color != "t" && this.thisGame.playerTiles[i].color != "j")
            {
                Tile tempTile = new Tile { color = this.thisGame.playerTiles[i].color, number = this.thisGame.playerTiles[i].number };
                if(!this.tempBoard.Any(item => item.number == tempTile.number && item.color == tempTile.color)) {

                    //SHOW TILE REPLACEMENT
                    PopupCtrl.Get.newTilePop.GetComponent<PopBadgeWonCtrl>().thisValue.overrideSprite = Resources.Load<Sprite>("Tiles/" + this.thisGame.playerTiles[i].number);

                    // Only g, b, y and r recolor the popup badge. Any other code keeps the color
                    // it already had.
                    if (this.thisGame.playerTiles[i].color == "g")
                    {
                        PopupCtrl.Get.newTilePop.GetComponent<PopBadgeWonCtrl>().badgeIcon.GetComponent<Image>().color = ColorCtrl.Get.green;
                    }
                    else if (this.thisGame.playerTiles[i].color == "b")
                    {
                        PopupCtrl.Get.newTilePop.GetComponent<PopBadgeWonCtrl>().badgeIcon.GetComponent<Image>().color = ColorCtrl.Get.blue;
                    }
                    else if (this.thisGame.playerTiles[i].color == "y")
                    {
                        PopupCtrl.Get.newTilePop.GetComponent<PopBadgeWonCtrl>().badgeIcon.GetComponent<Image>().color = ColorCtrl.Get.yellow;
                    }
                    else if (this.thisGame.playerTiles[i].color == "r")
                    {
                        PopupCtrl.Get.newTilePop.GetComponent<PopBadgeWonCtrl>().badgeIcon.GetComponent<Image>().color = ColorCtrl.Get.red;
                    }

                    PopUp pop = new PopUp();
                    pop.id = "action";
                    pop.type = "newtilereplace";
                    pop.headline = LangCtrl.TEXT["unplayable"].ToUpper();
                    pop.content = LangCtrl.TEXT["unplayable_sub"];
                    pop.aType = i;
                    pop.buttons = new string[] { LangCtrl.TEXT["get_new_tile"].ToUpper() };
                    PopupCtrl.Get.OpenPop(pop);

                }
            }
        }
    }

    /// <summary>
    /// Opens the same replacement popup for the fixed inventory slot 2, without checking the board.
    /// </summary>
    public void TestNewTile(){
        PopUp pop = new PopUp();
        pop.id = "action";
        pop.type = "newtilereplace";
        pop.headline = LangCtrl.TEXT["unplayable"].ToUpper();
        pop.content = LangCtrl.TEXT["unplayable_sub"];
        pop.aType = 2;
        pop.buttons = new string[] { LangCtrl.TEXT["get_new_tile"].ToUpper() };
        PopupCtrl.Get.OpenPop(pop);
    }

    //ANIMATION TURN
    private IEnumerator ShowThiefMove(GameObject gridObj, bool gotCombi, List<int> combiTilesList, float delay)
    {
        // Unlike ShowLastMove, this sets no brick color, because PublishBoard or RefreshBoard
        // already drew the thief field. Without a combi, the inventory is unlocked one second
        // later and no tile-replacement check follows.
        yield return new WaitForSeconds(delay);
        //show thiefMove
        gridObj.GetComponent<CtrlField>().AnimateThiefTurn();
        gridObj.GetComponent<CtrlField>().isTaken = true;
        gridObj.GetComponent<CtrlField>().owner = this.thisGame.oppId;

        yield return new WaitForSeconds(1f);

        if (gotCombi)
        {
            this.AnimateCombi(this.opponent, combiTilesList, 0);
        }
        else
        {
            this.EnableBtns(0, true);  
            print("inventoryReleased 3");      
            this.inventoryReleased = true;
            this.UnLockInventory(false, true, 1);
        }
    }

    //UNLOCK INVENTORY
    public void UnLockInventory(bool disableDrag, bool enableHandler, float delay)
    {
        // The wait runs in a coroutine, so a delay of 0 still applies after a yield and not during
        // the call.
        StartCoroutine(this.DoUnlockInventory(disableDrag, enableHandler, delay));
    }

    /// <summary>
    /// Only the first child of each inventory field is changed, and empty fields are skipped.
    /// disableDrag and the handler's enabled flag are written exactly as given.
    /// </summary>
    private IEnumerator DoUnlockInventory(bool disableDrag, bool enableHandler, float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (GameObject field in BoardCtrl.Get.inventoryFields)
        {
            if (field.transform.childCount > 0)
            {
                field.transform.GetChild(0).GetComponent<DragHandler>().disableDrag = disableDrag;
                field.transform.GetChild(0).GetComponent<DragHandler>().enabled = enableHandler;
            }
        }
    }

    //ANIMATE POINTS
    public IEnumerator AnimatePlayerPointsChange(float delay)
    {
        // Counts the displayed locked points up by one every 0.1 seconds until they reach the
        // stored value. It never counts down, so a display above the stored value is left as is.
        // For example, going from 40 to 45 takes 0.5 seconds.
        yield return new WaitForSeconds(delay);

        //SET OR SUBTRACT COMPLETE
        Init.Log("CurrLocked points: " + this.lockedPoints.text + " - Points to subtract: " + this.thisGame.lockedPoints, true);
        // int.Parse throws if the label does not hold a plain integer. Only PublishBoard and this
        // loop write it in this class.
        while (int.Parse(this.lockedPoints.text) < this.thisGame.lockedPoints)
        {
            this.lockedPoints.text = (int.Parse(this.lockedPoints.text) + 1).ToString();
            yield return new WaitForSeconds(0.1f);
        }
    }

    //ANIMATE POINTS
    public IEnumerator AnimateRunningPointsChange(float delay)
    {
        // The mirror of the locked-points counter: it only counts down, by one every 0.1 seconds.
        // For example, a display of 65 falling to a stored 0 takes 6.5 seconds.
        yield return new WaitForSeconds(delay);

        //SET OR SUBTRACT COMPLETE
        Init.Log("CurrRunning points: " + this.runningPoints.text + " - Points to subtract: " + this.thisGame.runningPoints, true);
        while (int.Parse(this.runningPoints.text) > this.thisGame.runningPoints)
        {
            this.runningPoints.text = (int.Parse(this.runningPoints.text) - 1).ToString();
            yield return new WaitForSeconds(0.1f);
        }
    }

    //ANIMATE COMBI
    public void AnimateCombi(string owner, List<int> combiTilesList, float delay)
    {

        // Locks are staggered 0.3 seconds apart from the given delay. For example, three combi
        // tiles with delay 0 lock at 0, 0.3 and 0.6 seconds, and the buttons are enabled at 0.9
        // seconds. Combi indexes are board placements into fieldObjects.
        float delayer = delay;

        // Bricks revealed by AnimateStarToTile are grey for the player and light grey for the
        // opponent.
        Color thisColor = ColorCtrl.Get.grey;
        if (owner == this.opponent){
            thisColor = ColorCtrl.Get.lightgrey;
        }

        for (int i = 0; i < combiTilesList.Count; i++)
        {
            // The thief tile inside a combi is locked at the running delay when it belongs to the
            // player. For the opponent it locks at a fixed 7.5 seconds and does not advance the
            // delay, so the other locks still come 0.3 seconds apart.
            if (this.thisGame.isThief && combiTilesList[i] == this.thisGame.newTilePlacement)
            {

				if (owner == this.player) {
					StartCoroutine(this.LockedAnimate(delayer, this.fieldObjects [combiTilesList[i]], owner, false));
					delayer += 0.3f;
				}
				else
				{
					StartCoroutine(this.LockedAnimate(7.5f, this.fieldObjects[combiTilesList[i]], owner, false));
				}

				this.fieldObjects[combiTilesList[i]].GetComponent<CtrlField>().isLocked = true;
				this.fieldObjects[combiTilesList[i]].GetComponent<CtrlField>().owner = owner;


			}
            else
            {
                // A number 13 field first turns its star into a brick, at the same delay as its
                // lock.
                if(this.fieldObjects[combiTilesList[i]].GetComponent<CtrlField>().number == 13){
                    StartCoroutine(this.AnimateStarToTile(delayer, this.fieldObjects[combiTilesList[i]], thisColor, owner));
                }

                StartCoroutine(this.LockedAnimate(delayer, this.fieldObjects[combiTilesList[i]], owner, false));
                // The field's isLocked and owner change at once, while the lock icon waits for
                // LockedAnimate.
                this.fieldObjects[combiTilesList[i]].GetComponent<CtrlField>().isLocked = true;
                this.fieldObjects[combiTilesList[i]].GetComponent<CtrlField>().owner = owner;
                delayer += 0.3f;
            }
        }

        this.EnableBtns(delayer, true);

        //ADD COMBI
        if (owner == player){
            if(this.thisGame.playerCombi > 1){
                this.gameWonPop = true;
            } else {
                //SHOW GAME INTRO
                if(!this.thisGame.isDemo){
                    
                    string tryThisType = string.Empty;
                    PopUp inGamePop = new PopUp();
                    inGamePop.id = "inGamePop";
                    inGamePop.type = "inGamePop";
                    // The first-combi text is used when nobody has taken the first combi yet or
                    // the player has; otherwise the plain combi text is used.
                    if(this.thisGame.firstCombiOwner == string.Empty || this.thisGame.firstCombiOwner == player){
                        tryThisType = "firstcombi";
                        inGamePop.headline = LangCtrl.TEXT["congratulation"];
                        inGamePop.content = LangCtrl.TEXT["got_first_combi"].Replace("§_BREAK_§ ", "\n");
                        inGamePop.buttons = new string[] { LangCtrl.TEXT["ok"].ToUpper()};
                        inGamePop.aType = 1;
                    } else {
                        tryThisType = "notfirstcombi";
                        inGamePop.headline = LangCtrl.TEXT["congratulation"];
                        inGamePop.content = LangCtrl.TEXT["got_combi"].Replace("§_BREAK_§ ", "\n");
                        inGamePop.buttons = new string[] { LangCtrl.TEXT["ok"].ToUpper()};
                        inGamePop.aType = 1;
                    }

                    StartCoroutine(this.ShowInGamePop(delayer, inGamePop, tryThisType));
                }
            }
        } else {
            // The opponent's combi count above 1 leads to the lost popup. Otherwise the inventory
            // unlocks after the locks, and the running points, which the combi bonus may have
            // raised on the display, count down from 1.5 seconds.
            if (this.thisGame.oppCombi > 1) {
                this.gameLostPop = true;
            } else {
                StartCoroutine(this.UnlockInvDelay(delayer));
                StartCoroutine(this.AnimateRunningPointsChange(1.5f));
            }
        
        }

        // gameLostPop may also have been set earlier by OpenGame, so the popup can come from
        // either source.
        if(this.gameLostPop || this.gameWonPop){
            StartCoroutine(this.ShowWonLostPop(delayer));
        }
    }

    /// <summary>
    /// Waits until the combi locks have played, then re-enables inventory dragging and checks for
    /// unplayable tiles.
    /// </summary>
    private IEnumerator UnlockInvDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        print("inventoryReleased 4");
        this.inventoryReleased = true;
        this.UnLockInventory(false, true, 0);
        this.CheckTileReplacement();
    }

    //SHOW TUTORIAL POPS
    private IEnumerator ShowInGamePop(float delay, PopUp textpop, string type)
    {
        // Opens the prepared popup after the delay. The type argument is not read here.
        yield return new WaitForSeconds(delay);
        PopupCtrl.Get.OpenPop(textpop);

    }

    //GAME PRIZES
    private IEnumerator ShowWonLostPop(float delay)
    {
        
        // Waits for the combi animation. Each branch clears its flag before acting, so a later
        // call does not repeat the popup.
        yield return new WaitForSeconds(delay);

        //HANDLE GAME LOST
        if (this.gameLostPop)
        {
            this.gameLostPop = false;

            // A loss resets the consecutive counter of the AI level, for levels 1 to 3 only.
            if(this.thisGame.isAI){
                if(this.thisGame.AIlevel == 1)
                {
                    PlayerPrefs.SetInt("easyConsecutiveCount", 0);
                }
                else if (this.thisGame.AIlevel == 2)
                {
                    PlayerPrefs.SetInt("mediumConsecutiveCount", 0);
                }
                else if (this.thisGame.AIlevel == 3)
                {
                    PlayerPrefs.SetInt("hardConsecutiveCount", 0);
                }
            }

            // Two PlayerPrefs counters are raised under conditions on the player record. The won
            // branch below runs the same checks.
            if (DBData.Get.player.review < 1)
            {
                PlayerPrefs.SetInt("winsAndReview", PlayerPrefs.GetInt("winsAndReview") + 1);
            }

            if (!DBData.Get.player.fbVIP && !DBData.Get.player.vip)
            {
                PlayerPrefs.SetInt("fbAndVIP", PlayerPrefs.GetInt("fbAndVIP") + 1);
            }

            PopUp youLostPop = new PopUp();
            youLostPop.id = "gameLost-" + this.thisGame.challengeId;
            youLostPop.type = "lostPop";
            youLostPop.aType = 2;
            youLostPop.headline = LangCtrl.TEXT["too_bad"].ToUpper();
            // The lost popup reports the locked points, which the player keeps.
            youLostPop.content = LangCtrl.TEXT["you_secured_x_points"].Replace("§_POINTS_§", this.thisGame.lockedPoints.ToString()).ToUpper();
            PopupCtrl.Get.OpenPop(youLostPop);

            // The stored running points drop to 0, and the display counts down to 0 starting at
            // 1.5 seconds.
            this.thisGame.runningPoints = 0;
            StartCoroutine(this.AnimateRunningPointsChange(1.5f));

            DBData.Get.player.played = DBData.Get.player.played + 1;
            DBData.Get.player.consecutiveWins = 0;

            if (this.thisGame.isRandom)
            {
                DBData.Get.player.randomPlayed = DBData.Get.player.randomPlayed + 1;
            }

            // The server is told the game status changed. The record and every allGames entry with
            // the same challengeId are then marked closed locally.
            DBData.Get.DataRequest("updateGameStatus", this.thisGame.challengeId);

            this.thisGame.status = "closed";
            foreach (Game aGame in MenuScreenCtrl.Get.allGames)
            {
                if (aGame.challengeId == this.thisGame.challengeId)
                {
                    aGame.status = this.thisGame.status;
                }
            }

            //AUTO DELTE GAME
            if (DBData.Get.player.autoDelete)
            {
                string gameStatus = "RUNNING";
                if (this.thisGame.deletedBy != string.Empty)
                {
                    gameStatus = "COMPLETE";
                }

                ParamDeleteGame jsonData = new ParamDeleteGame();
                jsonData.challengeId = this.thisGame.challengeId;
                jsonData.deletedBy = DBData.Get.player.userId;
                jsonData.gameStatus = gameStatus;
                jsonData.allGames = false;

                var jsontoSend = JsonUtility.ToJson(jsonData);
                DBData.Get.DataRequest("deleteSingleGame", jsontoSend);
            }
        }


        //HANDLE GAME WON
        if (this.gameWonPop)
        {
            this.gameWonPop = false;

            int wonPoints = 0;

            // A 25-point bonus applies when the opponent has no combi or took the first combi.
            if(this.thisGame.oppCombi == 0){
                wonPoints = 25;
            }

            //IF THE OPPONENTS FIRST CHARM TO THIEF
            if (this.thisGame.firstCombiOwner == this.thisGame.oppId)
            {
                wonPoints = 25;
            }

            // AI games award running plus locked points plus the bonus; for example, 30 + 50 + 25
            // = 105. Other games show only the locked points, so the bonus is dropped there.
            if (this.thisGame.isAI)
            {
                wonPoints = this.thisGame.runningPoints + this.thisGame.lockedPoints + wonPoints;
            }
            else
            {
                wonPoints = this.thisGame.lockedPoints;
            }

            if (this.thisGame.isAI)
            {
                if (this.thisGame.AIlevel == 1)
                {
                    PlayerPrefs.SetInt("easyConsecutiveCount", PlayerPrefs.GetInt("easyConsecutiveCount") + 1);
                }
                else if (this.thisGame.AIlevel == 2)
                {
                    PlayerPrefs.SetInt("mediumConsecutiveCount", PlayerPrefs.GetInt("mediumConsecutiveCount") + 1);
                }
                else if (this.thisGame.AIlevel == 3)
                {
                    PlayerPrefs.SetInt("hardConsecutiveCount", PlayerPrefs.GetInt("hardConsecutiveCount") + 1);
                }
            }

            if (DBData.Get.player.review < 1)
            {
                PlayerPrefs.SetInt("winsAndReview", PlayerPrefs.GetInt("winsAndReview") + 1);
            }

            if (!DBData.Get.player.fbVIP && !DBData.Get.player.vip)
            {
                PlayerPrefs.SetInt("fbAndVIP", PlayerPrefs.GetInt("fbAndVIP") + 1);
            }

            PopUp youWonPop = new PopUp();
            youWonPop.id = "wonPop-" + this.thisGame.challengeId;
            youWonPop.type = "wonPop";
            youWonPop.aType = 2;
            youWonPop.headline = LangCtrl.TEXT["congratulation"].ToUpper();
            youWonPop.content = LangCtrl.TEXT["you_won_x_points"].Replace("§_POINTS_§", wonPoints.ToString()).ToUpper();

            PopupCtrl.Get.OpenPop(youWonPop);

            //Send AF event
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("IsTrue", "true");
            AFCtrl.MultiEvent("view_congratulation", eventValues);


            // The display counts running points down from 1.5 seconds and locked points up from
            // 0.5 seconds.
            this.thisGame.runningPoints = 0;
            StartCoroutine(this.AnimateRunningPointsChange(1.5f));
            StartCoroutine(this.AnimatePlayerPointsChange(0.5f));

        }

        //REMOVE GAME FROM GLOBAL OBJECT
        if (DBData.Get.player.autoDelete)
        {
            // Matching games are collected first and removed afterwards, because removing from a
            // List inside its own foreach throws InvalidOperationException.
            var deleteThese = new List<Game>();
            foreach (Game aGame in MenuScreenCtrl.Get.allGames)
            {
                if (aGame.challengeId == this.thisGame.challengeId)
                {
                    deleteThese.Add(aGame);
                }
            }

            foreach (Game aGame in deleteThese)
            {
                MenuScreenCtrl.Get.allGames.Remove(aGame);
            }
        }
    }

    /// <summary>
    /// Opens only the won popup with a fixed 25 points; no counters, points or game lists change.
    /// </summary>
    public void TestAutoDelete(){
        PopUp youWonPop = new PopUp();
        youWonPop.id = "wonPop-" + this.thisGame.challengeId;
        youWonPop.type = "wonPop";
        youWonPop.aType = 2;
        youWonPop.headline = LangCtrl.TEXT["congratulation"].ToUpper();
        youWonPop.content = LangCtrl.TEXT["you_won_x_points"].Replace("§_POINTS_§", 25.ToString()).ToUpper();

        PopupCtrl.Get.OpenPop(youWonPop);
    }

    private IEnumerator AnimateStarToTile(float delay, GameObject gridObj, Color thisColor, string owner){
        yield return new WaitForSeconds(delay);


        // The star shrinks over 0.2 seconds while the brick is set to zero scale. The brick is
        // then colored, marked with the owner and scaled in with an overshoot.
        LeanTween.scale(gridObj.GetComponent<CtrlField>().oStar, new Vector3(0,0,0), 0.2f);
        gridObj.GetComponent<CtrlField>().oBrick.GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
        yield return new WaitForSeconds(0.2f);

        gridObj.GetComponent<CtrlField>().oStar.SetActive(false);
        gridObj.GetComponent<CtrlField>().isTaken = true;
        gridObj.GetComponent<CtrlField>().owner = owner;
        gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = thisColor;
        LeanTween.scale(gridObj.GetComponent<CtrlField>().oBrick, new Vector3(1,1,1), 0.3f).setEase(LeanTweenType.easeOutBack);

        gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);
        
    }

    public IEnumerator LockedAnimate(float delay, GameObject field, string owner, bool thief)
    {

        yield return new WaitForSeconds(delay);

        // The thief flag only silences the combi sound. Every call in this class passes false.
        if (!thief)
        {
            AudioCtrl.Get.CombiMove();
        }

        // The lock is white on the player's own fields and grey on anyone else's.
        if (owner == this.player)
        {
            field.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.white;
        }
        else
        {
            field.GetComponent<CtrlField>().oLocked.GetComponent<Image>().color = ColorCtrl.Get.grey;
        }

        field.GetComponent<CtrlField>().oLocked.SetActive(true);
        field.GetComponent<CtrlField>().isLocked = true;
    }

    //INVENTORY
    public void GenerateTile(int i, Tile thisTile, bool newTile, float aniDelay, bool doSwitch)
    {

        // The tile is parented to inventory slot i at zero scale and sized to invGridSize on both
        // axes.
        GameObject tileObj = Instantiate(BoardCtrl.Get.tilePrefab);
        tileObj.name = "Tile";
        tileObj.transform.SetParent(BoardCtrl.Get.inventoryFields[i].transform);
        tileObj.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);

        tileObj.GetComponent<RectTransform>().sizeDelta = new Vector2(BoardCtrl.Get.invGridSize, BoardCtrl.Get.invGridSize);
        tileObj.GetComponent<CtrlTile>().thisValue.overrideSprite = Resources.Load<Sprite>("Tiles/" + thisTile.number);
        tileObj.GetComponent<CtrlTile>().number = thisTile.number;
        tileObj.GetComponent<CtrlTile>().color = thisTile.color;
        // The drag handler is on but dragging is disabled, so a tile cannot be dragged until
        // DoUnlockInventory runs with disableDrag false.
        tileObj.GetComponent<DragHandler>().enabled = true;
        tileObj.GetComponent<DragHandler>().disableDrag = true;

        if (thisTile.color == "g")
        {
            tileObj.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.green;
        }
        else if (thisTile.color == "b")
        {
            tileObj.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.blue;
        }
        else if (thisTile.color == "y")
        {
            tileObj.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.yellow;
        }
        else if (thisTile.color == "r")
        {
            tileObj.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.red;
        }

        // A switch tile is not added to invTiles and not scaled in here. ShowSwitch does both the
        // swap and the scale-in one second later.
        if (doSwitch)
        {
            StartCoroutine(this.ShowSwitch(tileObj, 1, i));
        }
        else
        {
            if (newTile)
            {
                // A new tile replaces the existing invTiles entry at slot i, so that entry must
                // already exist. The unlock call re-applies disableDrag true to every slot after
                // the animation.
                this.invTiles[i] = tileObj;
                //IF NEW TILE UNLOCK FIRST INV
                GameCtrl2.Get.UnLockInventory(true, true, aniDelay + 0.1f);
            }
            else
            {
                this.invTiles.Add(tileObj);
            }

            // In a closed game, every inventory tile's handler is switched off.
            if(this.thisGame.status == "closed"){
                GameCtrl2.Get.UnLockInventory(true, false, 0);
            }

            // Each tile appears 0.1 seconds after the running delay and stores it back into wAni.
            // Since PrepareInventory passes wAni each time, tiles follow one another; after a
            // board delay of 0.25 they appear at 0.35, 0.45 and so on.
            aniDelay += 0.1f;
            this.wAni = aniDelay;
            StartCoroutine(this.LoadBoardAni(tileObj, this.wAni));
        }
    }

    /// <summary>
    /// Used for both board fields and inventory tiles. In demo games, GameIntroCtrl's whatSlide
    /// decides the guide arrows: 12 shows this object's arrow, 13 fades out all active arrows and
    /// shows this object's arrow once, and 14 or more only fades them out.
    /// </summary>
    private IEnumerator LoadBoardAni(GameObject thisObject, float wait)
    {
        yield return new WaitForSeconds(wait);
        LeanTween.scale(thisObject, new Vector3(1, 1, 1), 0.3f).setEase(LeanTweenType.easeOutBack);
        if (this.thisGame.isDemo)
        {
            //SHOW GUIDE ARROW
            if(GameIntroCtrl.Get.whatSlide == 12){
                float delay = 1f;
                thisObject.GetComponent<CtrlTile>().arrow.SetActive(true);
                LeanTween.alphaCanvas(thisObject.GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(), 1, 1f).setDelay(delay);
            } else if(GameIntroCtrl.Get.whatSlide == 13){
                for (int k = 0; k < GameCtrl2.Get.invTiles.Count; k++)
                {
                    if(GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow.activeSelf){
                        LeanTween.alphaCanvas(GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(), 0, 1f);
                        APICtrl.Get.DisableObject(1, GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow);
                    }
                }

                // guideArrowsDone lets only the first object animated on slide 13 get a new arrow.
                if(!GameIntroCtrl.Get.guideArrowsDone){
                    GameIntroCtrl.Get.guideArrowsDone = true;
                    float delay = 1f;
                    thisObject.GetComponent<CtrlTile>().arrow.SetActive(true);
                    LeanTween.alphaCanvas(thisObject.GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(), 1, 1f).setDelay(delay);
                }


            } else if(GameIntroCtrl.Get.whatSlide >= 14){
                for (int k = 0; k < GameCtrl2.Get.invTiles.Count; k++)
                {
                    if(GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow.activeSelf){
                        LeanTween.alphaCanvas(GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow.GetComponent<CanvasGroup>(), 0, 1f);
                        APICtrl.Get.DisableObject(1, GameCtrl2.Get.invTiles[k].GetComponent<CtrlTile>().arrow);
                    }
                }
            }
    
        }
    }

    //SWITCH OUT TILE
    private IEnumerator ShowSwitch(GameObject thisObject, float wait, int i)
    {
        // The old tile in invTiles[i] shrinks, then this object is hidden, given playerTiles[i]'s
        // sprite, number and color, and shown again after the old tile is destroyed. The whole
        // swap takes about 1.8 seconds including the first wait.
        yield return new WaitForSeconds(wait);

        LeanTween.scale(this.invTiles[i], new Vector3(0, 0, 0), 0.3f).setEase(LeanTweenType.easeInBack);
        yield return new WaitForSeconds(0.4f);

        thisObject.SetActive(false);

        thisObject.GetComponent<CtrlTile>().thisValue.overrideSprite = Resources.Load<Sprite>("Tiles/" + this.thisGame.playerTiles[i].number);
        thisObject.GetComponent<CtrlTile>().number = this.thisGame.playerTiles[i].number;
        thisObject.GetComponent<CtrlTile>().color = this.thisGame.playerTiles[i].color;

        if (this.thisGame.playerTiles[i].color == "g")
        {
            thisObject.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.green;
        }
        else if (this.thisGame.playerTiles[i].color == "b")
        {
            thisObject.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.blue;
        }
        else if (this.thisGame.playerTiles[i].color == "y")
        {
            thisObject.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.yellow;
        }
        else if (this.thisGame.playerTiles[i].color == "r")
        {
            thisObject.GetComponent<CtrlTile>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.red;
        }

        Destroy(this.invTiles[i]);

        yield return new WaitForSeconds(0.1f);
        thisObject.SetActive(true);

        LeanTween.scale(thisObject, new Vector3(1, 1, 1), 0.3f).setEase(LeanTweenType.easeOutBack);
    }

    //SEND TURN
    public void TakeTurn()
    {

        // The picked field is drawn as the player's with a grey brick, and any child named "Tile",
        // the dropped tile, is hidden.
        this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].GetComponent<CtrlField>().thisColor.SetActive(false);
        this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.grey;
        this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].GetComponent<CtrlField>().oBrick.SetActive(true);
        this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].GetComponent<CtrlField>().owner = this.player;
        this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].GetComponent<CtrlField>().isTaken = true;

        foreach(Transform child in this.fieldObjects[this.pickedField.GetComponent<CtrlField>().placement].transform){
            if(child.gameObject.name == "Tile"){
                child.gameObject.SetActive(false);
            }
        }

        //JSON POST
        GameSend gameSend = new GameSend();
        gameSend.challengeId = this.thisGame.challengeId;

        // Every empty inventory slot overwrites the value, so the highest empty index is sent. If
        // no slot is empty, the value GameSend starts with is kept.
        for (int i = 0; i < BoardCtrl.Get.inventoryFields.Count; i++)
        {
            if (BoardCtrl.Get.inventoryFields[i].transform.childCount == 0)
            {
                Init.Log("usedInvKey: " + i, false);
                gameSend.usedInvPlacement = i;
            }
        }

        gameSend.newTilePlacement = this.pickedField.GetComponent<CtrlField>().placement;
        gameSend.isThief = this.isThief;
        gameSend.isJoker = this.isJoker;
        // A shake sends the whole boardFields list, which ShakeBoard has already reordered.
        gameSend.shake = this.isShaken;

        if(this.isShaken){
            gameSend.newBoardFields = this.thisGame.boardFields;
        }

        if (!this.thisGame.isAI)
        {
            SpinnerCtrl.Get.ShowSpinner(false);
            SpinnerCtrl.Get.CDSeconds(2);
        }

        var jsontoSend = JsonUtility.ToJson(gameSend);

        // AI games write the placements into the local record, show the waiting title with a fixed
        // opponent name and pass the game and player id to AI.Get.AITakeTurn. Other games post the
        // JSON through the data manager.
        if (this.thisGame.isAI)
        {
            this.thisGame.usedInvPlacement = gameSend.usedInvPlacement;
            this.thisGame.newTilePlacement = gameSend.newTilePlacement;
            this.infoTitle.text = LangCtrl.TEXT["waiting_turn"].Replace("§_USERNAME_§", "Quency").ToUpper();
            AI.Get.AITakeTurn(this.thisGame, this.player);
        }
        else
        {
            DBData.Get.dataManager.TakeTurn(jsontoSend);
        }

        // Both buttons go grey once the turn is sent.
        this.SetBtnState(this.shakeBtn, false, ColorCtrl.Get.lightgrey);
        this.SetBtnState(this.refreshBtn, false, ColorCtrl.Get.lightgrey);

    }

    //REFRESH BTN
    public void RefreshBoard()
    {
        // Restores the turn button states, then replays what the opponent did. A shake is replayed
        // if the game reports one; otherwise the last move is replayed when a placement below 500
        // exists. A placement of exactly 500 replays nothing.
        if (this.thisGame.hasShaken)
        {
            this.SetBtnState(this.shakeBtn, false, ColorCtrl.Get.lightgrey);
        }
        else
        {
            this.SetBtnState(this.shakeBtn, true, ColorCtrl.Get.green);
        }
        this.SetBtnState(this.refreshBtn, true, ColorCtrl.Get.grey);

        if(this.thisGame.isShaken){
            this.isShaken = true;
            this.ShowOppShake(1f);
        } else if (this.thisGame.newTilePlacement < 500) {
            // Above 500 the opponent has made no move yet: there is none to replay.
            this.isShaken = false;
            GameObject gridObj = this.fieldObjects[this.thisGame.newTilePlacement];
            List<int> combiTilesList = new List<int>();
            bool gotCombi = false;

            if (this.thisGame.combiTiles.Count > 1)
            {
                gotCombi = true;
            }

            // A thief field only gets its brick recolored before the thief animation. A normal
            // field is put back to its free look, with its color shown and no brick, so
            // ShowLastMove can animate it again.
            if (this.thisGame.isThief)
            {
                gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.grey;
                StartCoroutine(this.ShowThiefMove(gridObj, gotCombi, this.thisGame.combiTiles, 1));
            }
            else
            {
                gridObj.GetComponent<CtrlField>().thisColor.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                gridObj.GetComponent<CtrlField>().thisColor.SetActive(true);
                gridObj.GetComponent<CtrlField>().oBrick.SetActive(false);

                // isShaken was cleared just above, so this replay always starts, one second later.
                if (!this.isShaken){StartCoroutine(this.ShowLastMove(gridObj, gotCombi, this.thisGame.combiTiles, 1));}
            }

        }

        // After a refresh, AI games are saved through AI.Get.Save while saveAI is set.
        if(this.thisGame.isAI){
            if(this.saveAI){
                AI.Get.Save(this.thisGame);
            }
        }

    }

    //MAKE SURE INVENTORIES ARE FILLED WITH CORRECT TILES
    public void CheckInventoryAbility(){

        // Collects the free board fields (owner "0", number not 13) as Tiles carrying id, color
        // and a string number.
        List<Tile> tempBoard = new List<Tile>();

        foreach(BoardField thisField in this.thisGame.boardFields){
            if(thisField.owner == "0" && thisField.number != 13){
                Tile newTile = new Tile();
                newTile.color = thisField.color;
                newTile.id = thisField.id;
                newTile.number = string.Empty + thisField.number;
                tempBoard.Add(newTile);
            }
        }

        for (int i = 0; i < this.thisGame.playerTiles.Count; i++)
        {
            if(!tempBoard.Contains(this.thisGame.playerTiles[i])) {
                
            }
        }
    }

    //OPPONENTS SHAKE
    public void ShowOppShake(float delay)
    {

        // Redraws start half a second after the given delay. Free fields and the opponent's newest
        // placement fade out after the delay, then each is redrawn from boardFields 0.01 seconds
        // apart in random order. The last-move replay is scheduled three seconds from this call.
        float wShake = 0.5f + delay;

        List<int> xList = new List<int>();
        List<BoardField> bfList = new List<BoardField>();

        // The loop runs over fieldObjects but indexes boardFields, so boardFields must hold at
        // least as many entries.
        for (int i = 0; i < this.fieldObjects.Count; i++)
        {

            BoardField thisField = this.thisGame.boardFields[i];
            if (thisField.owner == "0" && thisField.number != 13)
            {
                bfList.Add(thisField);
                xList.Add(i);
                LeanTween.alphaCanvas(this.fieldObjects[i].GetComponent<CanvasGroup>(), 0, 0.3f).setDelay(delay);
            }
        }

        //ADD NEW TILE TO FADE OUT
        bfList.Add(this.thisGame.boardFields[this.thisGame.newTilePlacement]);
        // The newest placement is added even though it is already owned, so it fades and is
        // redrawn with the rest. It must be a valid index, so this only works when a move is
        // pending.
        xList.Add(this.thisGame.newTilePlacement);
        LeanTween.alphaCanvas(this.fieldObjects[this.thisGame.newTilePlacement].GetComponent<CanvasGroup>(), 0, 0.3f).setDelay(delay);


        // Shuffles only the redraw order; each index still redraws its own field.
        for (int i = 0; i < xList.Count; i++)
        {
            int tempIndex = xList[i];
            int rcIndex = UnityEngine.Random.Range(i, xList.Count);
            xList[i] = xList[rcIndex];
            xList[rcIndex] = tempIndex;
        }

        for (int i = 0; i < bfList.Count; i++)
        {
            StartCoroutine(this.LetsShakeBoard(xList[i], wShake));
            wShake += 0.01f;
        }

        GameObject gridObj = this.fieldObjects[this.thisGame.newTilePlacement];
        if (this.thisGame.isThief)
        {
            gridObj.GetComponent<CtrlField>().oBrick.GetComponent<Image>().color = ColorCtrl.Get.grey;
            gridObj.GetComponent<CtrlField>().oBrick.SetActive(true);
            gridObj.GetComponent<CtrlField>().thisColor.SetActive(false);
            gridObj.GetComponent<CtrlField>().isTaken = true;
            StartCoroutine(this.ShowThiefMove(gridObj, this.gotCombi, this.thisGame.combiTiles, 3));
        }
        else
        {
            StartCoroutine(this.ShowLastMove(gridObj, this.gotCombi, this.thisGame.combiTiles, 3));
        }

        // Cleared at the end, so the next PublishBoard or TakeTurn sees no pending shake.
        this.isShaken = false;
    }

    //SHAKE IT BABY YEAY YEAY YEAY
    public void ShakeBoard()
    {

        // Uses up the one shake allowed per game and sets the local flag, which makes TakeTurn
        // send the reshuffled board.
        this.SetBtnState(this.shakeBtn, false, ColorCtrl.Get.lightgrey);
        this.thisGame.hasShaken = true;
        this.isShaken = true;

        float wShake = 0.5f;

        this.shakeableTiles.Clear();
        this.fieldPlaces.Clear();

        this.emptyFields.Clear();
        this.emptyFieldsSpaces.Clear();

        this.boardListShaken.Clear();

        for (int i = 0; i < this.fieldObjects.Count; i++)
        {

            BoardField thisField = this.thisGame.boardFields[i];
            // Only free fields whose number is not 13 move. Owned fields and 13 fields keep their
            // places, and the free ones fade out at once.
            if (thisField.owner == "0" && thisField.number != 13)
            {
                this.boardListShaken.Add(thisField);
                this.emptyFields.Add(thisField);
                this.emptyFieldsSpaces.Add(i);
                LeanTween.alphaCanvas(this.fieldObjects[i].GetComponent<CanvasGroup>(), 0, 0.3f);
            }
        }

        //SHUFFLE LIST
        for (int t = 0; t < this.boardListShaken.Count; t++)
        {
            BoardField tmp = this.boardListShaken[t];
            int r = UnityEngine.Random.Range(t, this.boardListShaken.Count);
            this.boardListShaken[t] = this.boardListShaken[r];
            this.boardListShaken[r] = tmp;
        }

        // The shuffled fields are written back into the same free positions, so they swap only
        // among themselves. For example, free positions 2, 5 and 9 holding A, B and C might end up
        // holding C, A and B.
        for (int i = 0; i < this.emptyFieldsSpaces.Count; i++)
        {
            int index = this.emptyFieldsSpaces[i];
            this.thisGame.boardFields[index] = this.boardListShaken[i];
        }

        // This second shuffle only randomizes the order in which positions are redrawn.
        for (int i = 0; i < this.emptyFieldsSpaces.Count; i++)
        {
            int tempIndex = this.emptyFieldsSpaces[i];
            int rcIndex = UnityEngine.Random.Range(i, this.emptyFieldsSpaces.Count);
            this.emptyFieldsSpaces[i] = this.emptyFieldsSpaces[rcIndex];
            this.emptyFieldsSpaces[rcIndex] = tempIndex;
        }

        for (int i = 0; i < this.emptyFields.Count; i++)
        {
            StartCoroutine(this.LetsShakeBoard(this.emptyFieldsSpaces[i], wShake));
            wShake += 0.01f;
        }
    }

    /// <summary>
    /// The object and field are read when the coroutine starts, before the wait. After ShakeBoard,
    /// that read already sees the new board content.
    /// </summary>
    private IEnumerator LetsShakeBoard(int x, float wShake)
    {

        GameObject gridObj = this.fieldObjects[x];
        BoardField thisField = this.thisGame.boardFields[x];


        yield return new WaitForSeconds(wShake);


        gridObj.GetComponent<CtrlField>().thisValue.overrideSprite = Resources.Load<Sprite>("Tiles/" + thisField.number);
        gridObj.GetComponent<CtrlField>().number = thisField.number;
        gridObj.GetComponent<CtrlField>().color = thisField.color;
        gridObj.GetComponent<CtrlField>().placement = x;
        gridObj.GetComponent<CtrlField>().owner = thisField.owner;
        gridObj.GetComponent<CtrlField>().isLocked = thisField.locked;

        // Uses the same color mapping as PublishBoard. Non-q colors do not reset the number and
        // star visibility.
        if (thisField.color == "g")
        {
            gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.green;
        }
        else if (thisField.color == "b")
        {
            gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.blue;
        }
        else if (thisField.color == "y")
        {
            gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.yellow;
        }
        else if (thisField.color == "r")
        {
            gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.red;
        }
        else if (thisField.color == "q")
        {
            gridObj.GetComponent<CtrlField>().thisColor.GetComponent<Image>().color = ColorCtrl.Get.white;
            gridObj.GetComponent<CtrlField>().oNumber.SetActive(false);
            gridObj.GetComponent<CtrlField>().oStar.SetActive(true);
        }


        // The field fades back in over 0.3 seconds, after ShakeBoard or ShowOppShake faded it out.
        LeanTween.alphaCanvas(this.fieldObjects[x].GetComponent<CanvasGroup>(), 1, 0.3f);
    }

    //REMATCH
    public void ReMatchBtn()
    {

        // AI games log the rematch event and build a new AI game after a short close. Other games
        // close the popup, store the opponent's name for the invite and request a challenge
        // against the opponent's id.
        if (this.thisGame.isAI)
        {
            //Send AF event

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("IsAI", "true");
            AFCtrl.MultiEvent("af_select_rematch", eventValues);
            StartCoroutine(this.doAIRematch());
        }
        else
        {
            PopupCtrl.Get.ClosePop();
            PopupCtrl.Get.inviteName = this.thisGame.oppName;
            DBData.Get.DataRequest("challengeFriend", this.thisGame.oppId);

            //Send AF event

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("IsAI", "false");
            AFCtrl.MultiEvent("af_select_rematch", eventValues);
        }
    }

    private IEnumerator doAIRematch()
    {
        // The level is read before the popup and screen are closed.
        int AILevel = this.thisGame.AIlevel;
        PopupCtrl.Get.ClosePop();
        StartCoroutine(APICtrl.Get.BasicClose());
        yield return new WaitForSeconds(1f);

        // Level 2 passes 7, level 3 passes 9, and any other level passes 5 to CreateAIGame.
        if (AILevel == 2)
        {
            AI.Get.CreateAIGame(7);
        }
        else if (AILevel == 3)
        {
            AI.Get.CreateAIGame(9);
        }
        else
        {
            AI.Get.CreateAIGame(5);
        }
    }
}
