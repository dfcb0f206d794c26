/*
 * Decides whether a given field on a 10 by 10 board sits in a line of five or more for a player.
 * CheckForCombi turns the board into encoded strings and walks from the field both ways along the
 * row, the column and both diagonals. A field counts if the player owns it or if it has number 13
 * and is unlocked. Fields of every qualifying line are gathered into lockedfieldIDs and sent out
 * with the line count through OnCheckCombi. They also stay readable in the public fields until the
 * next check.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bundles the CheckForCombi arguments so they can be printed as one JSON object.
/// </summary>
[System.Serializable]
public class ParamSaveInv
{
    public int field;
    public string player;
    public List<BoardField> boardFields;
    public string from;
}

public class GameValidation : MonoBehaviour
{
    public static GameValidation Get;

    

    /// <summary>
    /// Rebuilt on every check; a string's position in the list is used as its field number.
    /// </summary>
    private List<string> boardList = new List<string>();
    public List<int> lockedfieldIDs = new List<int>();
    public int combiCount;

    /// <summary>
    /// gotCombi is true when any line qualified, lockedList holds the fields of all qualifying
    /// lines, from is passed through unchanged, and combiCount counts the qualifying directions, 0
    /// to 4.
    /// </summary>
    public delegate void CheckDel(bool gotCombi, List<int> lockedList, string from, int combiCount);
    public event CheckDel OnCheckCombi;

    void Awake(){
        Get = this;
    }

    /// <summary>
    /// The row of field is field / 10 and its column is field % 10. boardFields must be in index
    /// order so that entry n describes field n for every position the walks reach.
    /// </summary>
    public void CheckForCombi(int field, string player, List<BoardField> boardFields, string from){
        ParamSaveInv SAV = new ParamSaveInv();
        SAV.field = field;
        SAV.player = player;
        SAV.boardFields = boardFields;
        SAV.from = from;

        
            string logJson = JsonUtility.ToJson(SAV);
            print("json: " + logJson);


        string oneBoardName = null;
        boardList.Clear();
        // Each entry becomes id-color-number-owner-lock, with lock as 1 or 0. After a split on
        // '-', part 2 is the number, part 3 the owner and part 4 the lock flag.
        foreach(BoardField oneBoard in boardFields){

            string lockThis = "0";
            if(oneBoard.locked){
                lockThis = "1";
            }

            oneBoardName = oneBoard.id + "-" + oneBoard.color + "-" + oneBoard.number + "-" + oneBoard.owner + "-" + lockThis;
            boardList.Add(oneBoardName);
        }




        string searchPlayer = player;

        combiCount = 0;
        // A new list is made on every call, so a subscriber that kept the previous list does not
        // see it change.
        lockedfieldIDs = new List<int>();
        bool gotCombi = false;
        // Pass 0 walks the row, pass 1 the column, pass 2 the diagonal stepping 11 and pass 3 the
        // diagonal stepping 9. Each walk stops at the board edge or at the first field that does
        // not count.
        for(int i = 0; i < 4; i++){

            List<int> foundCombiList = new List<int>();
            int currentField = field;

            // The starting field is counted whoever owns it, so four counting neighbours on one
            // line are enough.
            foundCombiList.Add(currentField);

            bool leftCheck = false;
            bool rightCheck = false;
            int direction = 0;
            switch(i){
                case 0:
                    leftCheck = currentField % 10 != 0;
                    rightCheck = currentField % 10 != 9;
                    direction = 1;
                    // Example: the field is 45, the player owns 43, 44, 46 and 47, and 42 and 48
                    // are someone else's. The left walk adds 44 and 43 and stops at 42. The right
                    // walk adds 46 and 47 and stops at 48. That gives five entries and a
                    // combination.
                    while(currentField % 10 != 0){
                        currentField -= direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }
                    currentField = field;
                    while(currentField % 10 != 9){
                        currentField += direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }

                    // More than four means five or more in a line, including the start field. Case
                    // 0 runs first, so setting the count to 1 here matches incrementing from zero.
                    if(foundCombiList.Count > 4){
                        gotCombi = true;
                        combiCount = 1;
                        foreach(int lockMeID in foundCombiList){
                            lockedfieldIDs.Add(lockMeID);
                        }
                    }
                break;

                case 1:
                    leftCheck = Mathf.Floor(currentField / 10) != 0;
                    rightCheck = Mathf.Floor(currentField / 10) != 9;
                    direction = 10;

                    while(Mathf.Floor(currentField / 10) != 0){
                        currentField -= direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }
                    currentField = field;
                    while(Mathf.Floor(currentField / 10) != 9){
                        currentField += direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }

                    if(foundCombiList.Count > 4){
                        gotCombi = true;
                        combiCount += 1;
                        // The start field is added again for every qualifying direction, so it
                        // appears more than once in lockedfieldIDs when lines cross there.
                        foreach(int lockMeID in foundCombiList){
                            lockedfieldIDs.Add(lockMeID);
                        }
                    }
                break;

                case 2:
                    leftCheck = (currentField % 10 != 0 && Mathf.Floor(currentField / 10) != 0);
                    rightCheck = (currentField % 10 != 9 && Mathf.Floor(currentField / 10) != 9);
                    direction = 11;

                    // A step of 11 changes row and column in the same direction. The backward walk
                    // halts at column 0 or row 0, and the forward walk halts at column 9 or row 9.
                    while(currentField % 10 != 0 && Mathf.Floor(currentField / 10) != 0){
                        currentField -= direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }
                    currentField = field;
                    while(currentField % 10 != 9 && Mathf.Floor(currentField / 10) != 9){
                        currentField += direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }

                    if(foundCombiList.Count > 4){
                        gotCombi = true;
                        combiCount += 1;
                        foreach(int lockMeID in foundCombiList){
                            lockedfieldIDs.Add(lockMeID);
                        }
                    }
                break;

                case 3:
                    // A step of 9 changes row and column in opposite directions, for example 45
                    // back to 36 and forward to 54. So the backward walk halts at column 9 or row
                    // 0, and the forward walk at column 0 or row 9.
                    leftCheck = (currentField % 10 != 9 && Mathf.Floor(currentField / 10) != 0);
                    rightCheck = (currentField % 10 != 0 && Mathf.Floor(currentField / 10) != 9);
                    direction = 9;
                    while(currentField % 10 != 9 && Mathf.Floor(currentField / 10) != 0){
                        currentField -= direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }
                    currentField = field;
                    while(currentField % 10 != 0 && Mathf.Floor(currentField / 10) != 9){
                        currentField += direction;

                        string[] oneField = boardList[currentField].Split("-"[0]);
                        if(oneField[3] == searchPlayer  || (oneField[2] == "13" && oneField[4] == "0") ){
                            foundCombiList.Add(currentField);
                        }else{
                            break;
                        }
                    }

                    if(foundCombiList.Count > 4){
                        gotCombi = true;
                        combiCount += 1;
                        foreach(int lockMeID in foundCombiList){
                            lockedfieldIDs.Add(lockMeID);
                        }
                    }
                break;

            }

        }  
        // The event fires only when something is subscribed, and it hands over the lockedfieldIDs
        // list itself, not a copy.
        if(OnCheckCombi != null) OnCheckCombi(gotCombi, lockedfieldIDs, from, combiCount);

	}
}
