/*
 * Runs single-player games against a move engine. CreateAIGame shuffles 100 board fields into a
 * 10x10 grid indexed row*10+column, deals from a 52-tile bag, and BinaryFormatter stores the Game
 * in aiGame.dat under the persistent data path; Save, SaveShake and TakeTurn rewrite that file
 * only when it already exists. An AI move goes from AIGetTile to AiFacade.GetMoveAsync, with the
 * board and inventories flattened into '^'-joined, '-'-separated strings, and back through
 * facadeAi_AiCalcDoneEvent. That callback writes the chosen field and tile into storage and queues
 * ApplyEngineMove on the main thread. AITakeTurn serves both sides: it claims the field, draws a
 * replacement, refills an empty bag, scores combis found by CheckForCombi and passes the turn,
 * starting MakeAITurn after a human move.
 */
using Newtonsoft.Json;
using Numfeud.Ai;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

public class AI : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake; other components reach this instance through AI.Get.
    /// </summary>
    public static AI Get;

    /// <summary>
    /// Reset to 0 whenever Delete or Create removes the save file.
    /// </summary>
    public int newTile = 0;
    public int joker = 0;
    public int thief = 0;
    /// <summary>
    /// Any positive value makes SaveShake set hasShaken on the saved game.
    /// </summary>
    public int shake = 0;
    public int progress = 0;
    public int aiCombi = 0;
    public int humanCombi = 0;
    public string firstCombi;
    public int humanDraws = 0;


    public List<Tile> bagTiles = new List<Tile>();
    public List<Tile> usedBagTiles = new List<Tile>();
    public List<Tile> dismissedTiles = new List<Tile>();
    /// <summary>
    /// boardFields, aiTiles and humanTiles are what TakeTurn encodes for the engine; AIGetTile
    /// reads from the Game it is given instead.
    /// </summary>
    public List<BoardField> boardFields = new List<BoardField>();
    public List<Tile> aiTiles = new List<Tile>();
    public List<Tile> humanTiles = new List<Tile>();
    public bool isThief = false;
    public string winner;
    /// <summary>
    /// Handed to Create by CreateAIGame; the level stored in a new game is set on the Game itself
    /// from oppInv.
    /// </summary>
    public int AIlevel;
    /// <summary>
    /// Polled every frame by Update, so setting it from any component requests a Delete on the next
    /// frame.
    /// </summary>
    public bool deleteGame;
    /// <summary>
    /// Most recent game built by CreateAIGame.
    /// </summary>
    public Game newAIGame;

    /// <summary>
    /// Tile drawn by the latest AITakeTurn call, for either side.
    /// </summary>
    public Tile tempNewPlayerTile;
    /// <summary>
    /// Game that the engine callback writes its move into; Load and AIGetTile replace it, so it
    /// must hold the live game before a request is sent.
    /// </summary>
    public Game storage = new Game();

    void Awake()
    {
        // Registers the singleton and sets the Mono reflection-serializer variable before any
        // serialization in this class runs.
        AI.Get = this;
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
    }
    void Update()
    {
        // Deletion requested through the flag happens here on the main thread, and the flag is
        // cleared first so it runs once per request.
        if (deleteGame)
        {
            deleteGame = false;
            Delete();
        }
    }

    static void c_AiCalcDoneEvent()
    {
        Debug.Log("GOT RESULT FROM ASYNC DLL");
    }


    public void Delete()
    {
        // File.Delete does not throw when the file is absent, so this also works when no save
        // exists.
        File.Delete(Application.persistentDataPath + "/aiGame.dat");
        newTile = 0;
    }

    public void OpenAIGame()
    {
        // Both branches open the same menu; only hasAI differs, telling the menu whether a saved
        // game exists.
        if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
        {
            MenuCtrl.Get.hasAI = true;
            MenuCtrl.Get.OpenSubMenu(MenuCtrl.Get.singlePlayerMenu);
        }
        else
        {
            MenuCtrl.Get.hasAI = false;
            MenuCtrl.Get.OpenSubMenu(MenuCtrl.Get.singlePlayerMenu);
        }
    }

    public void GoToGame()
    {
        // Closes the current menu and resumes the saved game; Load does nothing if there is no
        // save.
        MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0);
        Load();
    }







    /// <summary>
    /// Deletes an existing save, then writes the new game; whatLevel is not used.
    /// </summary>
    public void Create(int whatLevel, Game thisGame)
    {
        // Removing an existing save also resets newTile to 0, as Delete does.
        if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
        {
            File.Delete(Application.persistentDataPath + "/aiGame.dat");
            newTile = 0;
        }
        {
            // This block runs unconditionally, so Create always leaves a new save holding
            // thisGame.
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(Application.persistentDataPath + "/aiGame.dat");
            bf.Serialize(file, thisGame);
            file.Close();
        }

    }

    public void Save(Game thisGame)
    {
        // Only overwrites an existing save; without an earlier Create nothing is written.
        if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(Application.persistentDataPath + "/aiGame.dat");
            bf.Serialize(file, thisGame);
            file.Close();
        }

    }


    public void Load()
    {
        // Restores the saved game into storage so that an engine reply lands in it, then hands the
        // same game to APICtrl.
        if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + "/aiGame.dat", FileMode.Open);
            Game savedGame = (Game)bf.Deserialize(file);
            storage = savedGame;
            file.Close();
            APICtrl.Get.TryGame(savedGame);
        }
    }

    public void TakeTurn(bool gotCombi)
    {
        // The live GameCtrl2 game is written only when gotCombi is true and a save exists; the
        // engine request below is sent in every case.
        if (gotCombi)
        {
            if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(Application.persistentDataPath + "/aiGame.dat");
                bf.Serialize(file, GameCtrl2.Get.thisGame);
                file.Close();
            }
        }



        AiFacade facadeAi = new AiFacade();
        // The reply arrives through facadeAi_AiCalcDoneEvent, which writes into storage, not into
        // this component's lists.
        facadeAi.AiCalcDoneEvent += facadeAi_AiCalcDoneEvent;


        string newGameData = String.Empty;
        string newAIData = String.Empty;
        string newHumanData = String.Empty;
        for (int i = 0; i < boardFields.Count; i++)
        {
            int locked = 0;
            if (boardFields[i].locked)
            {
                locked = 1;
            }
            // Each field becomes id-color-number-owner-locked with locked as 0 or 1, e.g. field 5,
            // color r, number 3, unowned and unlocked gives 5-r-3-0-0; entries are joined by ^.
            newGameData += boardFields[i].id + "-" + boardFields[i].color + "-" + boardFields[i].number + "-" + boardFields[i].owner + "-" + locked + "^";
        }
        // Drops the trailing separator; with no fields the string stays empty.
        newGameData = newGameData.TrimEnd('^');

        for (int i = 0; i < aiTiles.Count; i++)
        {
            // Tiles are encoded as id-color-number, without owner or lock.
            newAIData += aiTiles[i].id + "-" + aiTiles[i].color + "-" + aiTiles[i].number + "^";
        }
        newAIData = newAIData.TrimEnd('^');

        for (int i = 0; i < humanTiles.Count; i++)
        {
            newHumanData += humanTiles[i].id + "-" + humanTiles[i].color + "-" + humanTiles[i].number + "^";
        }
        newHumanData = newHumanData.TrimEnd('^');

        // Arguments go in the order board, AI inventory, human inventory.
        facadeAi.GetMoveAsync(newGameData, newAIData, newHumanData);

    }
    public void SaveShake()
    {
        if (File.Exists(Application.persistentDataPath + "/aiGame.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(Application.persistentDataPath + "/aiGame.dat");
            Game savedGame = GameCtrl2.Get.thisGame;
            // The OR means a positive shake sets hasShaken, and nothing here ever clears it.
            savedGame.hasShaken |= shake > 0;
            bf.Serialize(file, savedGame);
            file.Close();
        }
    }


    /// <summary>
    /// oppInv sets both the level (5, 7 and 9 map to 1, 2 and 3; other values leave AIlevel
    /// unassigned) and the number of tiles dealt to the AI, while the player always gets 5.
    /// </summary>
    public void CreateAIGame(int oppInv)
    {
        // 100 fields in id-color-number-owner-locked form: colors r, g, y and b each carry numbers
        // 1 to 12 twice, plus four q fields numbered 13, all unowned.
        string allFields = "1-r-1-0-0^2-r-1-0-0^3-r-2-0-0^4-r-2-0-0^5-r-3-0-0^6-r-3-0-0^7-r-4-0-0^8-r-4-0-0^9-r-5-0-0^10-r-5-0-0^11-r-6-0-0^12-r-6-0-0^13-r-7-0-0^14-r-7-0-0^15-r-8-0-0^16-r-8-0-0^17-r-9-0-0^18-r-9-0-0^19-r-10-0-0^20-r-10-0-0^21-r-11-0-0^22-r-11-0-0^23-r-12-0-0^24-r-12-0-0^25-g-1-0-0^26-g-1-0-0^27-g-2-0-0^28-g-2-0-0^29-g-3-0-0^30-g-3-0-0^31-g-4-0-0^32-g-4-0-0^33-g-5-0-0^34-g-5-0-0^35-g-6-0-0^36-g-6-0-0^37-g-7-0-0^38-g-7-0-0^39-g-8-0-0^40-g-8-0-0^41-g-9-0-0^42-g-9-0-0^43-g-10-0-0^44-g-10-0-0^45-g-11-0-0^46-g-11-0-0^47-g-12-0-0^48-g-12-0-0^49-y-1-0-0^50-y-1-0-0^51-y-2-0-0^52-y-2-0-0^53-y-3-0-0^54-y-3-0-0^55-y-4-0-0^56-y-4-0-0^57-y-5-0-0^58-y-5-0-0^59-y-6-0-0^60-y-6-0-0^61-y-7-0-0^62-y-7-0-0^63-y-8-0-0^64-y-8-0-0^65-y-9-0-0^66-y-9-0-0^67-y-10-0-0^68-y-10-0-0^69-y-11-0-0^70-y-11-0-0^71-y-12-0-0^72-y-12-0-0^73-b-1-0-0^74-b-1-0-0^75-b-2-0-0^76-b-2-0-0^77-b-3-0-0^78-b-3-0-0^79-b-4-0-0^80-b-4-0-0^81-b-5-0-0^82-b-5-0-0^83-b-6-0-0^84-b-6-0-0^85-b-7-0-0^86-b-7-0-0^87-b-8-0-0^88-b-8-0-0^89-b-9-0-0^90-b-9-0-0^91-b-10-0-0^92-b-10-0-0^93-b-11-0-0^94-b-11-0-0^95-b-12-0-0^96-b-12-0-0^97-q-13-0-0^98-q-13-0-0^99-q-13-0-0^100-q-13-0-0";
        // 52 tiles: ids 1 to 48 are r, y, b and g numbered 1 to 12, 49 and 50 are j tiles, 51 and
        // 52 are t tiles; AITakeTurn always refills ids above 48, and the engine callback sets
        // isThief for ids above 50.
        string possibleTiles = "1-r-1^2-r-2^3-r-3^4-r-4^5-r-5^6-r-6^7-r-7^8-r-8^9-r-9^10-r-10^11-r-11^12-r-12^13-y-1^14-y-2^15-y-3^16-y-4^17-y-5^18-y-6^19-y-7^20-y-8^21-y-9^22-y-10^23-y-11^24-y-12^25-b-1^26-b-2^27-b-3^28-b-4^29-b-5^30-b-6^31-b-7^32-b-8^33-b-9^34-b-10^35-b-11^36-b-12^37-g-1^38-g-2^39-g-3^40-g-4^41-g-5^42-g-6^43-g-7^44-g-8^45-g-9^46-g-10^47-g-11^48-g-12^49-j-J^50-j-J^51-t-T^52-t-T";

        newAIGame = new Game();
        newAIGame.boardFields = new List<BoardField>();
        newAIGame.bagTiles = new List<Tile>();
        newAIGame.aiTiles = new List<Tile>();
        newAIGame.playerTiles = new List<Tile>();
        newAIGame.usedTiles = new List<Tile>();
        newAIGame.tempBoardFields = new List<BoardField>();
        newAIGame.abandonTiles = new List<Tile>();
        newAIGame.combiTiles = new List<int>();
        if (oppInv == 5)
        {
            newAIGame.AIlevel = 1;
        }
        else if (oppInv == 7)
        {
            newAIGame.AIlevel = 2;
        }
        else if (oppInv == 9)
        {
            newAIGame.AIlevel = 3;
        }
        newAIGame.isAI = true;
        // Points start at 100; AITakeTurn takes 1 per plain move and moves 25 or 10 into
        // lockedPoints per scored combi.
        newAIGame.runningPoints = 100;
        newAIGame.oppId = "ai";
        newAIGame.oppName = "Quency";
        newAIGame.whosTurn = "pl";
        newAIGame.status = "open";
        newAIGame.newTilePlacement = 999;
        newAIGame.usedInvPlacement = 0;
        newAIGame.playerCombi = 0;
        newAIGame.oppCombi = 0;
        newAIGame.lockedPoints = 0;
        newAIGame.switchPlacement = 0;
        newAIGame.switchID = 0;
        newAIGame.winner = String.Empty;
        newAIGame.firstCombiOwner = String.Empty;
        newAIGame.hasDouble = String.Empty;
        newAIGame.cleanSheet = String.Empty;
        newAIGame.comeBack = String.Empty;


        string[] allFieldsArr = allFields.Split('^');
        List<string> fieldList = new List<string>(allFieldsArr);
        // Fisher-Yates shuffle: at step i, the entries not yet drawn fill positions i to the end,
        // one is picked (Range's upper bound is exclusive), and the entry at i moves into the
        // picked slot so it can still be drawn. Each field string is used exactly once, and draw
        // order becomes grid order.
        for (int i = 0; i < fieldList.Count; i++)
        {
            string temp = fieldList[i];
            int randomIndex = UnityEngine.Random.Range(i, fieldList.Count);
            string[] prepNewB = fieldList[randomIndex].Split('-');
            BoardField newB = new BoardField();
            newB.id = int.Parse(prepNewB[0]);
            newB.color = prepNewB[1];
            newB.number = int.Parse(prepNewB[2]);
            // Owner is taken from the string, "0" for every field; the trailing locked digit is
            // ignored and locked starts false.
            newB.owner = prepNewB[3];
            newB.locked = false;
            newB.combi = false;
            newAIGame.boardFields.Add(newB);
            // The same newB object goes into both boardFields and tempBoardFields.
            newAIGame.tempBoardFields.Add(newB);
            fieldList[randomIndex] = temp;
        }

        string[] allTilesArr = possibleTiles.Split('^');
        List<string> tilesList = new List<string>(allTilesArr);
        // The bag is filled in string order; the only randomness comes from the draws below.
        for (int i = 0; i < tilesList.Count; i++)
        {
            string[] prepNew = tilesList[i].Split('-');
            Tile newTile = new Tile();
            newTile.color = prepNew[1];
            newTile.number = prepNew[2];
            newTile.id = int.Parse(prepNew[0]);
            newAIGame.bagTiles.Add(newTile);
        }

        for (int i = 0; i < oppInv; i++)
        {
            // Each draw removes its tile from the bag; with oppInv 7 the bag drops from 52 to 45,
            // then to 40 after the player's 5.
            int randomIndex = UnityEngine.Random.Range(0, newAIGame.bagTiles.Count);
            Tile tmpTile = newAIGame.bagTiles[randomIndex];
            newAIGame.aiTiles.Add(tmpTile);
            newAIGame.bagTiles.Remove(tmpTile);
        }

        for (int i = 0; i < 5; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, newAIGame.bagTiles.Count);
            Tile tmpTile = newAIGame.bagTiles[randomIndex];
            newAIGame.playerTiles.Add(tmpTile);
            newAIGame.bagTiles.Remove(tmpTile);
        }
        // Saving before the board opens means later Save, SaveShake and TakeTurn calls find an
        // existing file.
        Create(AIlevel, newAIGame);
        StartGameBoard(newAIGame);

    }

    private void StartGameBoard(Game thisGame)
    {
        // Closes a menu only if one is open, then hands the game to APICtrl to display.
        if (MenuCtrl.Get.currMenu != null)
        {
            MenuCtrl.Get.currMenu.GetComponent<CtrlMenuAnimation>().AnimateCloseMenu(0f);
        }



        APICtrl.Get.TryGame(thisGame);
    }


    private void AIGetTile(Game thisGame)
    {
        // Uses the same encoding as TakeTurn but reads from thisGame, with playerTiles as the
        // human inventory.
        string newGameData = string.Empty;
        string newAIData = string.Empty;
        string newHumanData = string.Empty;

        for (int i = 0; i < thisGame.boardFields.Count; i++)
        {
            string tempBoardField = thisGame.boardFields[i].id + "-" + thisGame.boardFields[i].color + "-" + thisGame.boardFields[i].number + "-" + thisGame.boardFields[i].owner;
            int loc = 0;
            if (thisGame.boardFields[i].locked)
            {
                loc = 1;
            }

            tempBoardField += "-" + loc;

            newGameData += tempBoardField + "^";
        }
        newGameData = newGameData.TrimEnd('^');

        for (int i = 0; i < thisGame.playerTiles.Count; i++)
        {
            newHumanData += thisGame.playerTiles[i].id + "-" + thisGame.playerTiles[i].color + "-" + thisGame.playerTiles[i].number + "^";
        }
        newHumanData = newHumanData.TrimEnd('^');

        for (int i = 0; i < thisGame.aiTiles.Count; i++)
        {
            newAIData += thisGame.aiTiles[i].id + "-" + thisGame.aiTiles[i].color + "-" + thisGame.aiTiles[i].number + "^";
        }
        newAIData = newAIData.TrimEnd('^');

        // Assigned before GetMoveAsync because the callback reads storage once the engine answers.
        storage = thisGame;

        AiFacade facadeAi = new AiFacade();
        facadeAi.AiCalcDoneEvent += facadeAi_AiCalcDoneEvent;

        facadeAi.GetMoveAsync(newGameData, newAIData, newHumanData);
    }

    /// <summary>
    /// The engine may raise this event off Unity's main thread. Only plain game data is changed
    /// here, and the Unity work in ApplyEngineMove() goes through the main-thread queue.
    /// </summary>
    private void facadeAi_AiCalcDoneEvent(AiResult result)
    {
        // Ids 51 and 52 are the bag's t tiles, so playing one flags the move as a thief move.
        if (result.Id > 50)
        {
            storage.isThief = true;
        }
        else
        {
            storage.isThief = false;

        }

        // Converts the engine's column X and row Y into a board index, e.g. X 3 and Y 4 give 43,
        // which AITakeTurn then claims.
        storage.newTilePlacement = (result.Y * 10) + result.X;



        // NumberString uses the id-color-number tile encoding sent to the engine; the tile is
        // recorded as used for the later bag refill.
        string[] prepUsed = result.NumberString.Split('-');
        Tile newUsed = new Tile();
        newUsed.id = int.Parse(prepUsed[0]);
        newUsed.color = prepUsed[1];
        newUsed.number = prepUsed[2];
        storage.usedTiles.Add(newUsed);

        // Finds the AI inventory slot holding that tile id; the last match wins, and without a
        // match usedInvPlacement keeps its earlier value. AITakeTurn puts the drawn tile into this
        // slot.
        for (int i = 0; i < storage.aiTiles.Count; i++)
        {
            if (storage.aiTiles[i] != null && storage.aiTiles[i].id == newUsed.id)
            {
                storage.usedInvPlacement = i;
            }
        }


        // Unity objects are touched only in ApplyEngineMove, so it is queued for the main thread
        // instead of being called here.
        DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
        {
            ApplyEngineMove();
        });

    }
    /// <summary>
    /// Applies a finished move for playerID, either "pl" or the opponent id; newTilePlacement and
    /// usedInvPlacement must already name the claimed field and the inventory slot that was played.
    /// </summary>
    public void AITakeTurn(Game chal, string playerID)
    {
        float aiTurnDelay = 0f;
        chal.boardFields[chal.newTilePlacement].owner = playerID;
        if (playerID == "pl")
        {
            // The human's tile is copied into usedTiles here; the engine's tile was already added
            // in the callback.
            Tile newUsed = new Tile();
            newUsed.id = chal.playerTiles[chal.usedInvPlacement].id;
            newUsed.color = chal.playerTiles[chal.usedInvPlacement].color;
            newUsed.number = string.Empty + chal.playerTiles[chal.usedInvPlacement].number;
            chal.usedTiles.Add(newUsed);

        }

        // The draw happens before the refill below, which restocks the bag right after its last
        // tile is taken, so the next call draws from the refilled bag.
        int randomIndex = UnityEngine.Random.Range(0, chal.bagTiles.Count);

        Tile newTile = new Tile();
        // Intro slides 12 and 13 hand out a fixed j tile (id 49) or t tile (id 51); a random bag
        // tile is still removed below in every case.
        if (chal.isDemo && GameIntroCtrl.Get.whatSlide == 12)
        {
            newTile = new Tile() { id = 49, color = "j", number = "J" };

        }
        else if (chal.isDemo && GameIntroCtrl.Get.whatSlide == 13)
        {
            newTile = new Tile() { id = 51, color = "t", number = "T" };
        }
        else
        {
            newTile = chal.bagTiles[randomIndex];
        }
        chal.bagTiles.RemoveAt(randomIndex);
        tempNewPlayerTile = newTile;

        // Rebuilt on each call after this move's field is claimed, so it lists only fields still
        // unowned, leaving out number-13 fields.
        GameCtrl2.Get.playableFields.Clear();
        for (int i = 0; i < chal.boardFields.Count; i++)
        {
            if (chal.boardFields[i].owner == "0" && chal.boardFields[i].number != 13)
            {
                FieldCheck t = new FieldCheck();
                t.color = chal.boardFields[i].color;
                t.number = string.Empty + chal.boardFields[i].number;
                GameCtrl2.Get.playableFields.Add(t);
            }
        }
        //CLEAN IF NECCESSARY
        if (chal.bagTiles.Count < 1)
        {
            // Refill: ids above 48 (j and t tiles) always return; a numbered tile returns only if
            // an unowned field still has its color and number, so a used r-7 comes back while one
            // r-7 field is free, and otherwise it goes to abandonTiles once.
            for (int k = 0; k < chal.usedTiles.Count; k++)
            {
                if (chal.usedTiles[k] != null)
                {
                    if (chal.usedTiles[k].id > 48)
                    {
                        chal.bagTiles.Add(chal.usedTiles[k]);
                    }
                    else
                    {
                        bool areYouPlayable = false;
                        foreach (FieldCheck f in GameCtrl2.Get.playableFields)
                        {
                            if (f.color == chal.usedTiles[k].color && f.number == chal.usedTiles[k].number)
                            {
                                areYouPlayable = true;
                            }
                        }
                        if (areYouPlayable)
                        {
                            chal.bagTiles.Add(chal.usedTiles[k]);
                        }
                        else if (!chal.abandonTiles.Contains(chal.usedTiles[k]))
                        {
                            chal.abandonTiles.Add(chal.usedTiles[k]);
                        }
                    }
                }
            }
            // Every used tile has now been returned or abandoned, so the used list starts over.
            chal.usedTiles.Clear();

        }


        List<int> lockedFieldIDs = new List<int>();
        // Checks the four lines through the field just claimed.
        CombiCheckJSONReturn res = CheckForCombi(chal.newTilePlacement, chal.whosTurn, chal.boardFields);
        bool combiCloseOnly = false;
        if (res.combiCount > 0)
        {
            // A combi is scored only when fewer than 2 combi-flagged fields were met along the
            // lines; otherwise the move costs 1 point like a plain move.
            if (res.shownedFields.Count < 2)
            {
                combiCloseOnly = true;
                for (int i = 0; i < chal.boardFields.Count; i++)
                {
                    // lockedfieldIDs can list the claimed field once per qualifying line; Contains
                    // makes the repeats harmless.
                    if (res.lockedfieldIDs.Contains(i))
                    {
                        chal.boardFields[i].locked = true;
                        chal.boardFields[i].owner = playerID;
                        // Only fields not yet flagged as combi are passed to the animation.
                        if (!chal.boardFields[i].combi)
                        {
                            lockedFieldIDs.Add(i);
                        }
                    }
                }
                float combiDelay = 0f;
                if (playerID == "ai")
                {
                    combiDelay = 2f;
                    chal.oppCombi++;
                }
                else
                {
                    chal.playerCombi++;
                }
                GameCtrl2.Get.AnimateCombi(playerID, lockedFieldIDs, combiDelay);
                aiTurnDelay = 3f;
                // The game's first combi moves 25 points from runningPoints to lockedPoints and
                // later ones move 10: from 100, a first combi gives 75 and 25, and a second gives
                // 65 and 35.
                if (chal.firstCombiOwner == string.Empty)
                {
                    chal.firstCombiOwner = playerID;
                    chal.firstCombi = true;
                    chal.runningPoints = chal.runningPoints - 25;
                    chal.lockedPoints = chal.lockedPoints + 25;
                }
                else
                {
                    chal.firstCombi = false;
                    chal.runningPoints = chal.runningPoints - 10;
                    chal.lockedPoints = chal.lockedPoints + 10;
                }
            }
            else
            {
                chal.runningPoints--;
                GameCtrl2.Get.runningPoints.text = chal.runningPoints.ToString();
            }
        }
        else
        {
            chal.runningPoints--;
            GameCtrl2.Get.runningPoints.text = chal.runningPoints.ToString();
        }

        if (playerID == "pl")
        {
            // The drawn tile replaces the played one in the same inventory slot, on screen as well
            // as in the data.
            chal.playerTiles[chal.usedInvPlacement] = newTile;
            GameCtrl2.Get.GenerateTile(chal.usedInvPlacement, newTile, true, SpinnerCtrl.Get.spinnerCount + 0.5f, false);
        }
        else
        {
            chal.aiTiles[chal.usedInvPlacement] = newTile;
            // During the intro, an AI move after slide 10 advances the slides.
            if (chal.isDemo && GameIntroCtrl.Get.whatSlide > 10)
            {
                GameIntroCtrl.Get.SlideCtrl(false);
            }
        }


        if (playerID == "pl")
        {
            // During the intro, a human combi ends the demo with the success popup, queued for the
            // main thread, and the turn is not passed.
            if (chal.isDemo && res.gotCombi)
            {
                DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
                {
                    StartCoroutine(ShowEndPop(true));
                });

            }
            else
            {
                chal.whosTurn = chal.oppId;
                // After a scored combi, this method does not start the AI turn.
                if (!combiCloseOnly)
                {
                    StartCoroutine(MakeAITurn(chal, aiTurnDelay));
                }

            }
        }
        else
        {
            // After the AI's move, the turn returns to the player and the board is redrawn.
            GameCtrl2.Get.infoTitle.text = LangCtrl.TEXT["your_turn"].Replace("§_USERNAME_§", "Quency").ToUpper();
            chal.whosTurn = "pl";
            GameCtrl2.Get.RefreshBoard();

        }

    }

    IEnumerator ShowEndPop(bool won)
    {
        // Waits 3 seconds, then opens the intro end popup with success or failure text and a
        // single start button.
        yield return new WaitForSeconds(3f);
        PopUp textpop = new PopUp();
        textpop.id = "cdintroend";
        textpop.type = "cdintroend";
        if (won)
        {
            textpop.headline = LangCtrl.TEXT["congratulation"];
            // The break placeholder is replaced only where a space follows it.
            textpop.content = LangCtrl.TEXT["intro_end_success"].Replace("§_BREAK_§ ", "\n");
        }
        else
        {
            textpop.headline = LangCtrl.TEXT["to_bad"];
            textpop.content = LangCtrl.TEXT["intro_end_failure"].Replace("§_BREAK_§ ", "\n");
        }

        textpop.buttons = new[] { LangCtrl.TEXT["start_playing"] };

        PopupCtrl.Get.OpenPop(textpop);
    }

    /// <summary>
    /// Waits the given delay, shows the spinner and waits 2 more seconds before asking the engine,
    /// so the request is sent at least 2 seconds after the human move.
    /// </summary>
    public IEnumerator MakeAITurn(Game chal, float delay)
    {
        yield return new WaitForSeconds(delay);
        SpinnerCtrl.Get.ShowSpinner(false);
        yield return new WaitForSeconds(2f);
        AIGetTile(chal);
    }

    /// <summary>
    /// Board index is row*10+column on a 10x10 grid. In each of four directions, a line starts at
    /// field and walks both ways while the next field is owned by player or is an unlocked
    /// number-13 field; field itself is counted without checking its owner. A line of 5 or more
    /// with fewer than 2 locked fields is a combi, and all its indices go into lockedfieldIDs.
    /// </summary>
    private CombiCheckJSONReturn CheckForCombi(int field, string player, List<BoardField> boardFields)
    {
        List<int> lockedFields = new List<int>();
        List<int> showFields = new List<int>();
        bool gotCombi = false;
        int combiCount = 0;
        for (int t = 0; t < 4; t++)
        {
            int findCounter = field;
            List<int> line = new List<int>();
            line.Add(findCounter);
            int direction = 0, lockedCount = 0;
            switch (t)
            {
                case 0: //waagerecht
                    direction = 1;
                    // The edge test runs before each step, so the walk stays in its row: from 43
                    // it checks 42, 41 and 40, then stops at column 0.
                    while (findCounter % 10 != 0)
                    {
                        findCounter -= direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    findCounter = field;
                    while (findCounter % 10 != 9)
                    {
                        findCounter += direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (line.Count > 4 && lockedCount < 2)
                    {
                        gotCombi = true;
                        combiCount++;
                        for (int s = 0; s < line.Count; s++)
                        {
                            lockedFields.Add(line[s]);
                        }
                    }
                    break;
                case 1: //senkrecht
                    direction = 10;
                    lockedCount = 0;
                    // Integer division already gives the row; the walk stops at row 0 going up and
                    // at row 9 going down.
                    while (Mathf.Floor(findCounter / 10) != 0)
                    {
                        findCounter -= direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    findCounter = field;
                    while (Mathf.Floor(findCounter / 10) != 9)
                    {
                        findCounter += direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (line.Count > 4 && lockedCount < 2)
                    {
                        gotCombi = true;
                        combiCount++;
                        for (int u = 0; u < line.Count; u++)
                        {
                            lockedFields.Add(line[u]);
                        }
                    }
                    break;
                case 2: //diagonal rechts
                    // A step of 11 moves one row and one column together: backward up-left until
                    // column 0 or row 0, forward down-right until column 9 or row 9.
                    direction = 11;
                    lockedCount = 0;
                    while (findCounter % 10 != 0 && Mathf.Floor(findCounter / 10) != 0)
                    {
                        findCounter -= direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    findCounter = field;
                    while (findCounter % 10 != 9 && Mathf.Floor(findCounter / 10) != 9)
                    {
                        findCounter += direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (line.Count > 4 && lockedCount < 2)
                    {
                        gotCombi = true;
                        combiCount++;
                        for (int v = 0; v < line.Count; v++)
                        {
                            lockedFields.Add(line[v]);
                        }
                    }
                    break;
                case 3: //diagonal links
                    // A step of 9 runs the other diagonal: backward up-right until column 9 or row
                    // 0, forward down-left until column 0 or row 9.
                    direction = 9;
                    lockedCount = 0;
                    while (findCounter % 10 != 9 && Mathf.Floor(findCounter / 10) != 0)
                    {
                        findCounter -= direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    findCounter = field;
                    while (findCounter % 10 != 0 && Mathf.Floor(findCounter / 10) != 9)
                    {
                        findCounter += direction;
                        if (boardFields[findCounter].owner == player || (boardFields[findCounter].number == 13 && !boardFields[findCounter].locked))
                        {
                            line.Add(findCounter);
                            if (boardFields[findCounter].locked)
                            {
                                lockedCount++;
                            }
                            if (boardFields[findCounter].combi)
                            {
                                showFields.Add(findCounter);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (line.Count > 4 && lockedCount < 2)
                    {
                        gotCombi = true;
                        combiCount++;
                        for (int w = 0; w < line.Count; w++)
                        {
                            lockedFields.Add(line[w]);
                        }
                    }
                    break;
            }
        }
        // gotCombi is true exactly when combiCount is above 0, and combiCount can reach 4 when all
        // directions qualify.
        return new CombiCheckJSONReturn { gotCombi = gotCombi, combiCount = combiCount, lockedfieldIDs = lockedFields, shownedFields = showFields };
    }

    void ApplyEngineMove()
    {
        // Runs from the main-thread queue and applies the engine's move to storage as the
        // opponent.
        SpinnerCtrl.Get.HideSpinner();
        AITakeTurn(storage, storage.oppId);
    }

}
/// <summary>
/// Serializable set of game lists and counters, with the same counter fields as AI.
/// </summary>
[Serializable]
public class AIGameData
{
    public List<Tile> bagTiles;
    public List<Tile> aiTiles;
    public List<Tile> playerTiles;
    public List<Tile> usedTiles;
    public List<BoardField> boardFields;
    public List<BoardField> tempBoardFields;
    public List<Tile> abandonTiles;
    public List<int> combiTiles;
    public int newTile = 0;
    public int joker = 0;
    public int thief = 0;
    public int shake = 0;
    public int progress = 0;
    public int aiCombi = 0;
    public int humanCombi = 0;
    public string firstCombi;
    public int humanDraws = 0;
    public bool isThief = false;
    public string winner;
    public int AIlevel;
}

/// <summary>
/// Same counters, but the bag, used and dismissed tiles, board and both inventories are each held
/// as one string.
/// </summary>
[Serializable]
public class AIGameDataOld
{
    public string bagString;
    public string usedBagString;
    public string dismissedTilesString;
    public string gameBoardString;
    public string aiTiles;
    public string humanTiles;
    public int newTile = 0;
    public int joker = 0;
    public int thief = 0;
    public int shake = 0;
    public int progress = 0;
    public int aiCombi = 0;
    public int humanCombi = 0;
    public string firstCombi;
    public int humanDraws = 0;
    public bool isThief = false;
    public string winner;
    public int AIlevel;
}
/// <summary>
/// Color and number are strings, so the refill in AITakeTurn compares them directly with a Tile's
/// string fields.
/// </summary>
[Serializable]
public class FieldCheck
{
    public string color;
    public string number;
}

/// <summary>
/// Result of CheckForCombi.
/// </summary>
[Serializable]
public class CombiCheckJSONReturn
{
    public bool gotCombi;
    public int combiCount;
    /// <summary>
    /// Indices of every qualifying line, with the start field repeated once per line.
    /// </summary>
    public List<int> lockedfieldIDs;
    /// <summary>
    /// Combi-flagged fields met while walking in any direction, whether or not their line
    /// qualified.
    /// </summary>
    public List<int> shownedFields;
}

[Serializable]
public class TakeAITurnReturn
{
}
