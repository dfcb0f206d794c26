using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Numfeud.Ai
{
    /// <summary>
    /// The computer's move engine. GetMoveAsync takes the board as "id-color-number-owner-locked"
    /// fields joined by '^' (index = row * 10 + column, owner "0", "pl" or "ai", locked 0 or 1) and
    /// both hands as "id-color-number" tiles joined by '^', picks a move for "ai" off the calling
    /// thread and raises AiCalcDoneEvent with it on that worker thread.
    /// Legal moves: a colour tile on a free field of its colour and number, a joker (j) on any free
    /// field, neither on a 13; a thief (t) on an unlocked field of "pl".
    /// Choice, lines counted as AI.CheckForCombi counts them: the move that closes the most lines
    /// for "ai"; else the one that cuts most off the longest line "pl" could close with its hand;
    /// else the one that makes the longest "ai" line through its field; then colour tiles before
    /// jokers before thieves; remaining ties at random.
    /// When no tile fits anywhere the engine answers a swap: a tile (colour tiles first) laid on a
    /// field "ai" already owns, so AI.AITakeTurn leaves the board as it is, moves the tile to the
    /// used tiles, draws a new one into its slot and hands the turn back.
    /// </summary>
    public class AiFacade
    {
        public event Action<AiResult> AiCalcDoneEvent;

        private class Board
        {
            public string[] color;
            public int[] number;
            public string[] owner;
            public bool[] locked;
        }

        public Task GetMoveAsync(string board, string aiTiles, string humanTiles)
        {
            return Task.Run(() =>
            {
                AiResult result = FindMove(board, aiTiles, humanTiles);
                if (AiCalcDoneEvent != null)
                {
                    AiCalcDoneEvent(result);
                }
            });
        }

        private static AiResult FindMove(string boardData, string aiData, string humanData)
        {
            string[] fields = boardData.Split('^');
            Board b = new Board { color = new string[fields.Length], number = new int[fields.Length], owner = new string[fields.Length], locked = new bool[fields.Length] };
            for (int i = 0; i < fields.Length; i++)
            {
                string[] p = fields[i].Split('-');
                b.color[i] = p[1];
                b.number[i] = int.Parse(p[2]);
                b.owner[i] = p[3];
                b.locked[i] = p[4] == "1";
            }
            List<string> aiHand = Hand(aiData);
            List<string> humanHand = Hand(humanData);

            List<KeyValuePair<string, int>> moves = Moves(b, aiHand, "ai");
            if (moves.Count == 0)
            {
                return Swap(b, aiHand);
            }

            int threatBefore = Threat(b, humanHand);
            List<KeyValuePair<string, int>> best = new List<KeyValuePair<string, int>>();
            int[] bestKey = null;
            foreach (KeyValuePair<string, int> move in moves)
            {
                int combis, longest;
                Measure(b, move.Value, "ai", out combis, out longest);
                int spoiled = 0;
                if (threatBefore > 0)
                {
                    string was = b.owner[move.Value];
                    b.owner[move.Value] = "ai";
                    spoiled = threatBefore - Threat(b, humanHand);
                    b.owner[move.Value] = was;
                }
                string kind = move.Key.Split('-')[1];
                int cost = kind == "t" ? 2 : (kind == "j" ? 1 : 0);
                int[] key = { combis, spoiled, longest, -cost };
                int cmp = bestKey == null ? 1 : Compare(key, bestKey);
                if (cmp > 0)
                {
                    bestKey = key;
                    best.Clear();
                }
                if (cmp >= 0)
                {
                    best.Add(move);
                }
            }
            KeyValuePair<string, int> chosen = best[Random.Shared.Next(best.Count)];
            return Result(chosen.Key, chosen.Value);
        }

        private static List<string> Hand(string data)
        {
            return new List<string>(data.Split('^', StringSplitOptions.RemoveEmptyEntries));
        }

        private static int Compare(int[] a, int[] c)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != c[i])
                {
                    return a[i].CompareTo(c[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Every legal (tile, field) for who: colour tiles and jokers on free fields that are not
        /// 13, thieves on unlocked fields of the other player.
        /// </summary>
        private static List<KeyValuePair<string, int>> Moves(Board b, List<string> hand, string who)
        {
            string other = who == "ai" ? "pl" : "ai";
            List<KeyValuePair<string, int>> moves = new List<KeyValuePair<string, int>>();
            foreach (string tile in hand)
            {
                string[] t = tile.Split('-');
                for (int i = 0; i < b.owner.Length; i++)
                {
                    bool free = b.owner[i] == "0" && b.number[i] != 13;
                    bool legal = t[1] == "t" ? (b.owner[i] == other && !b.locked[i])
                        : free && (t[1] == "j" || (t[1] == b.color[i] && t[2] == b.number[i].ToString()));
                    if (legal)
                    {
                        moves.Add(new KeyValuePair<string, int>(tile, i));
                    }
                }
            }
            return moves;
        }

        /// <summary>
        /// The longest line "pl" could close with one tile of its hand, 0 when it can close none.
        /// </summary>
        private static int Threat(Board b, List<string> humanHand)
        {
            int threat = 0;
            foreach (KeyValuePair<string, int> move in Moves(b, humanHand, "pl"))
            {
                int combis, longest;
                Measure(b, move.Value, "pl", out combis, out longest);
                if (combis > 0 && longest > threat)
                {
                    threat = longest;
                }
            }
            return threat;
        }

        /// <summary>
        /// The lines through field for who as AI.CheckForCombi walks them (row, column, both
        /// diagonals; a cell counts when who owns it or it is an unlocked 13; at most one locked
        /// cell): combis is the number of lines of five or more, longest the longest line.
        /// </summary>
        private static void Measure(Board b, int field, string who, out int combis, out int longest)
        {
            combis = 0;
            longest = 0;
            int[] rowStep = { 0, 1, 1, 1 };
            int[] colStep = { 1, 0, 1, -1 };
            for (int d = 0; d < 4; d++)
            {
                int count = 1, lockedCount = 0;
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    int r = field / 10, c = field % 10;
                    while (true)
                    {
                        r += sign * rowStep[d];
                        c += sign * colStep[d];
                        int i = r * 10 + c;
                        if (r < 0 || r > 9 || c < 0 || c > 9 || !(b.owner[i] == who || (b.number[i] == 13 && !b.locked[i])))
                        {
                            break;
                        }
                        count++;
                        if (b.locked[i])
                        {
                            lockedCount++;
                        }
                    }
                }
                if (lockedCount < 2)
                {
                    longest = Math.Max(longest, count);
                    if (count > 4)
                    {
                        combis++;
                    }
                }
            }
        }

        /// <summary>
        /// No tile fits: a colour tile (any tile if the hand has none) on a field "ai" owns, which
        /// AI.AITakeTurn turns into a swap. Without such a field, a free field that is not 13.
        /// </summary>
        private static AiResult Swap(Board b, List<string> aiHand)
        {
            List<string> tiles = aiHand.FindAll(t => t.Split('-')[1] != "j" && t.Split('-')[1] != "t");
            if (tiles.Count == 0)
            {
                tiles = aiHand;
            }
            List<int> own = new List<int>();
            List<int> free = new List<int>();
            for (int i = 0; i < b.owner.Length; i++)
            {
                if (b.owner[i] == "ai")
                {
                    own.Add(i);
                }
                else if (b.owner[i] == "0" && b.number[i] != 13)
                {
                    free.Add(i);
                }
            }
            List<int> targets = own.Count > 0 ? own : (free.Count > 0 ? free : new List<int> { 0 });
            return Result(tiles[Random.Shared.Next(tiles.Count)], targets[Random.Shared.Next(targets.Count)]);
        }

        private static AiResult Result(string tile, int field)
        {
            return new AiResult { Id = int.Parse(tile.Split('-')[0]), X = field % 10, Y = field / 10, NumberString = tile };
        }
    }
}
