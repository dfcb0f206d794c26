/*
 * Tests the computer's move engine directly, without the scene. Each test sets up owners, locks
 * and 13s in static arrays and serialises them in the engine's board format. It then runs AiFacade
 * once per move and checks which tile it returned and where it was placed. A returned field index
 * is Y * 10 + X.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Numfeud.Ai;
using Xunit;

/// <summary>
/// The computer's move engine (AiFacade) on boards built here in AI.cs's wire format.
/// Field i has colour "rgyb"[i / 25] and number i % 12 + 1 unless a test makes it a 13.
/// </summary>
public class AiEngineTests
{
    /// <summary>
    /// Colours run in quarters: fields 0-24 are r, 25-49 g, 50-74 y and 75-99 b.
    /// </summary>
    private static string Col(int i) { return "rgyb".Substring(i / 25, 1); }
    /// <summary>
    /// Numbers cycle through 1 to 12, so field 24 is 24 % 12 + 1 = 1.
    /// </summary>
    private static int Num(int i) { return i % 12 + 1; }
    /// <summary>
    /// Builds the hand tile that matches a field, for example Fits(1, 24) gives "1-r-1".
    /// </summary>
    private static string Fits(int id, int field) { return id + "-" + Col(field) + "-" + Num(field); }

    /// <summary>
    /// Each field holds "0" when free, "pl" for the player or "ai" for the computer.
    /// </summary>
    private static string[] owner;
    private static bool[] locked;
    private static HashSet<int> thirteens;

    private static void NewBoard()
    {
        owner = Enumerable.Repeat("0", 100).ToArray();
        locked = new bool[100];
        thirteens = new HashSet<int>();
    }

    private static string BoardData()
    {
        // Each field becomes id-colour-number-owner-locked, with a 1-based id, and the fields are
        // joined by "^". For example, field 22 as a free 13 is written "23-q-13-0-0".
        return string.Join("^", Enumerable.Range(0, 100).Select(i => (i + 1) + "-" + (thirteens.Contains(i) ? "q-13" : Col(i) + "-" + Num(i)) + "-" + owner[i] + "-" + (locked[i] ? 1 : 0)));
    }

    private static AiResult Move(string aiHand, string plHand)
    {
        AiFacade engine = new AiFacade();
        AiResult got = null;
        // The result arrives through the event, so the handler is attached before the request is
        // made. Wait blocks until the task has finished, after which got must be set.
        engine.AiCalcDoneEvent += r => got = r;
        engine.GetMoveAsync(BoardData(), aiHand, plHand).Wait();
        Assert.NotNull(got);
        // The returned Id must match the id at the head of the returned tile string.
        Assert.Equal(got.Id, int.Parse(got.NumberString.Split('-')[0]));
        return got;
    }

    [Fact]
    public void CompletesFiveThroughFree13_BeforeBlockingThePlayer()
    {
        NewBoard();
        owner[20] = owner[21] = owner[23] = "ai";
        thirteens.Add(22);
        owner[60] = owner[61] = owner[62] = owner[63] = "pl";
        AiResult r = Move(Fits(1, 24) + "^" + Fits(2, 64) + "^49-j-J", Fits(3, 64));
        // Field 24 is X 4, Y 2 (2 * 10 + 4). Tile "1-r-1" there fills row 20-24 together with the
        // computer's 20, 21 and 23 and the free 13 at 22, and the engine picks this ahead of 64,
        // where the player's four could be closed.
        Assert.Equal((1, 4, 2), (r.Id, r.X, r.Y));
        Assert.Equal(Fits(1, 24), r.NumberString);
    }

    [Fact]
    public void BlocksTheFourThePlayerCouldClose()
    {
        NewBoard();
        owner[50] = owner[51] = owner[52] = owner[53] = "pl";
        owner[7] = owner[8] = "ai";
        AiResult r = Move(Fits(1, 9) + "^49-j-J^" + Fits(2, 88), Fits(3, 54) + "^" + Fits(4, 77));
        // The joker (49) goes to X 4, Y 5, which is field 54, where the player's tile would close
        // 50-54.
        Assert.Equal((49, 4, 5), (r.Id, r.X, r.Y));
    }

    [Fact]
    public void ThiefTakesOnlyAnUnlockedFieldOfThePlayer()
    {
        NewBoard();
        owner[30] = owner[31] = owner[32] = owner[33] = "pl";
        locked[31] = true;
        owner[70] = "pl";
        locked[70] = true;
        owner[5] = "ai";
        // The move is asked for ten times, and every answer must be the thief on one of the
        // player's unlocked fields. Field 31 and field 70 are locked.
        for (int n = 0; n < 10; n++)
        {
            AiResult r = Move("51-t-T", Fits(1, 34));
            Assert.Equal("51-t-T", r.NumberString);
            Assert.Contains(r.Y * 10 + r.X, new[] { 30, 32, 33 });
        }
    }

    [Fact]
    public void NeverAnIllegalMove_AndSwapsOnItsOwnFieldWhenNothingFits()
    {
        // A fixed seed makes every run build the same 40 boards.
        Random rnd = new Random(7);
        // 52 tiles: ids 1-48 are colour tiles taken twelve per colour, then jokers 49-50 and
        // thieves 51-52.
        List<string> all = Enumerable.Range(0, 48).Select(i => (i + 1) + "-" + "rybg".Substring(i / 12, 1) + "-" + (i % 12 + 1))
            .Concat(new[] { "49-j-J", "50-j-J", "51-t-T", "52-t-T" }).ToList();
        for (int game = 0; game < 40; game++)
        {
            NewBoard();
            for (int i = 0; i < 100; i++)
            {
                // In the first 20 games about a quarter of the fields go to each side. After that
                // only about a tenth in all are owned.
                int o = rnd.Next(game < 20 ? 4 : 20);
                owner[i] = o == 0 ? "pl" : o == 1 ? "ai" : "0";
                // An owned field is locked about one time in three.
                locked[i] = owner[i] != "0" && rnd.Next(3) == 0;
                // About one field in 25 becomes a free, unlocked 13.
                if (rnd.Next(25) == 0) { thirteens.Add(i); owner[i] = "0"; locked[i] = false; }
            }
            // The computer's hand holds 5 to 9 tiles, and the player gets five of the remaining
            // ones.
            List<string> hand = all.OrderBy(t => rnd.Next()).Take(5 + rnd.Next(5)).ToList();
            List<string> plHand = all.Except(hand).OrderBy(t => rnd.Next()).Take(5).ToList();

            // A thief may only take an unlocked field of the player. Any other tile needs a free
            // field that is not a 13: a joker fits any such field, and a colour tile only one of
            // its own colour and number.
            Func<string, int, bool> legal = (tile, f) =>
            {
                string[] t = tile.Split('-');
                bool free = owner[f] == "0" && !thirteens.Contains(f);
                return t[1] == "t" ? owner[f] == "pl" && !locked[f]
                    : free && (t[1] == "j" || (t[1] == Col(f) && t[2] == Num(f).ToString()));
            };
            AiResult r = Move(string.Join("^", hand), string.Join("^", plHand));
            int field = r.Y * 10 + r.X;
            Assert.Contains(r.NumberString, hand);
            Assert.True(legal(r.NumberString, field), "illegal " + r.NumberString + " on " + field);
        }

        NewBoard();
        // Every field is the player's and locked, apart from the computer's own 40 and 41. No tile
        // fits anywhere, so the engine must swap the colour tile on one of its own fields.
        owner = Enumerable.Repeat("pl", 100).ToArray();
        locked = Enumerable.Repeat(true, 100).ToArray();
        owner[40] = owner[41] = "ai";
        AiResult swap = Move("1-r-1^51-t-T", "2-r-2");
        Assert.Equal("1-r-1", swap.NumberString);
        Assert.Contains(swap.Y * 10 + swap.X, new[] { 40, 41 });
    }
}
