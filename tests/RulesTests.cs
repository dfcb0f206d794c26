using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The five-in-a-row check (GameValidation.CheckForCombi, reported through OnCheckCombi) and
/// DBData.TimeStamp's keys.
/// </summary>
public class RulesTests
{
    // A board of 100 fields in id order, owned by nobody; owned fields go to "pl", and the
    // given 13s are free (unlocked) unless listed as locked too.
    static (bool got, List<int> locked, string from, int count) Check(int placed, int[] owned,
        int[] thirteens = null, int[] lockedIds = null, int[] opponent = null)
    {
        Engine.Clear();
        var board = new List<BoardField>();
        for (int i = 0; i < 100; i++)
        {
            board.Add(new BoardField { id = i, color = "r", number = 1, owner = "0" });
        }
        foreach (int f in owned.Append(placed)) board[f].owner = "pl";
        foreach (int f in thirteens ?? new int[0]) board[f].number = 13;
        foreach (int f in lockedIds ?? new int[0]) board[f].locked = true;
        foreach (int f in opponent ?? new int[0]) board[f].owner = "ai";

        var v = new GameObject("validation").AddComponent<GameValidation>();
        (bool, List<int>, string, int)? result = null;
        v.OnCheckCombi += (got, list, from, count) => result = (got, list, from, count);
        v.CheckForCombi(placed, "pl", board, "test");
        Assert.NotNull(result);
        return result.Value;
    }

    [Theory]
    [InlineData(44, new[] { 42, 43, 45, 46 })]         // row
    [InlineData(44, new[] { 14, 24, 34, 54 })]         // column
    [InlineData(44, new[] { 11, 22, 33, 55 })]         // diagonal, step 11
    [InlineData(36, new[] { 18, 27, 45, 54 })]         // anti-diagonal, step 9
    [InlineData(9, new[] { 5, 6, 7, 8 })]              // row ending at the right edge
    [InlineData(90, new[] { 50, 60, 70, 80 })]         // column ending at the bottom edge
    [InlineData(9, new[] { 18, 27, 36, 45 })]          // anti-diagonal from the top-right corner
    [InlineData(40, new[] { 41, 42, 43, 44, 45 })]     // six in a row from the left edge
    public void A_line_of_five_or_more_scores_once_and_locks_its_fields(int placed, int[] owned)
    {
        var r = Check(placed, owned);

        Assert.True(r.got);
        Assert.Equal(1, r.count);
        Assert.Equal("test", r.from);
        Assert.Equal(owned.Append(placed).OrderBy(x => x), r.locked.OrderBy(x => x));
    }

    [Theory]
    [InlineData(44, new[] { 42, 43, 45 }, null, null, null)]             // four in a row
    [InlineData(44, new[] { 41, 42, 43, 46 }, null, null, new[] { 45 })] // broken by the opponent
    [InlineData(10, new[] { 8, 9, 11, 12 }, null, null, null)]           // a row does not wrap to the row above
    [InlineData(30, new[] { 8, 19, 41, 52 }, null, null, null)]          // a diagonal does not wrap
    [InlineData(39, new[] { 21, 30, 48, 57 }, null, null, null)]         // an anti-diagonal does not wrap
    [InlineData(44, new[] { 42, 43, 46 }, new[] { 45 }, new[] { 45 }, null)] // a locked 13 is not free
    public void No_line_reports_nothing(int placed, int[] owned, int[] thirteens, int[] lockedIds, int[] opponent)
    {
        var r = Check(placed, owned, thirteens, lockedIds, opponent);

        Assert.False(r.got);
        Assert.Equal(0, r.count);
        Assert.Empty(r.locked);
    }

    [Fact]
    public void Free_13s_count_for_the_player_and_crossing_lines_count_twice()
    {
        var free = Check(44, new[] { 42, 43, 46 }, thirteens: new[] { 45 });
        Assert.True(free.got);
        Assert.Equal(new[] { 42, 43, 44, 45, 46 }, free.locked.OrderBy(x => x));

        var cross = Check(44, new[] { 40, 41, 42, 43, 4, 14, 24, 34 });
        Assert.Equal(2, cross.count);
        Assert.Equal(10, cross.locked.Count);
        Assert.Equal(2, cross.locked.Count(x => x == 44));
    }

    // The key equals the format of "now" taken just before or just after the call.
    static void Now(DBData db, string key, Func<DateTime, string> format)
    {
        DateTime before = DateTime.UtcNow;
        string value = db.TimeStamp(key);
        DateTime after = DateTime.UtcNow;
        Assert.Contains(value, new[] { format(before), format(after) });
    }

    static string Ms(DateTime d) => ((long)(d - new DateTime(1970, 1, 1)).TotalSeconds) + "000";

    [Fact]
    public void TimeStamp_gives_each_key_its_format()
    {
        TestScene.Start();
        var db = DBData.Get;
        Now(db, "full", d => d.ToString("yyyyMMddHHmmss"));
        Now(db, "snapshotYear", d => d.ToString("yyyy"));
        Now(db, "year", d => d.ToString("yyyy"));
        Now(db, "snapshotMonth", d => d.ToString("yyyyMM"));
        Now(db, "snapshotDay", d => d.ToString("yyyyMMdd"));
        Now(db, "basic", d => d.ToString("yyyyMMdd"));
        Now(db, "weekPlus", d => d.AddDays(7).ToString("yyyyMMddHHmmss"));
        Now(db, "addDay", d => d.AddDays(1).ToString("yyyyMMddHHmmss"));
        Now(db, "monthPlus", d => d.AddMonths(1).ToString("yyyyMMddHHmmss"));
        Now(db, "monthsPlus3", d => d.AddMonths(3).ToString("yyyyMMddHHmmss"));
        Now(db, "monthsPlus6", d => d.AddMonths(6).ToString("yyyyMMddHHmmss"));
        Now(db, "yearPlus", d => d.AddYears(1).ToString("yyyyMMddHHmmss"));
        Now(db, "test", d => d.AddMinutes(1).ToString("yyyyMMddHHmmss"));
        Now(db, "endTime", d => d.AddDays(365).ToString("yyyy-MM-dd'T'HH:mm'Z'", CultureInfo.InvariantCulture));
        Now(db, "snapshotLastYear", d => Ms(new DateTime(d.Year - 1, 1, 1)));
        Now(db, "snapshotLastMonth", d => Ms(new DateTime(d.Year, d.Month, 1).AddMonths(-1)));
        Now(db, "snapshotLastDay", d => Ms(d.Date.AddDays(-1)));

        // The week number: unpadded for "week", two digits after the year for "snapshotWeek".
        string week = db.TimeStamp("week");
        Assert.InRange(int.Parse(week), 1, 53);
        Assert.Equal(DateTime.UtcNow.ToString("yyyy") + week.PadLeft(2, '0'), db.TimeStamp("snapshotWeek"));

        // Last week's Monday, local time: 6 to 12 days back.
        string lastWeek = db.TimeStamp("snapshotLastWeek");
        DateTime monday = new DateTime(1970, 1, 1).AddSeconds(long.Parse(lastWeek) / 1000);
        Assert.Equal(DayOfWeek.Monday, monday.DayOfWeek);
        Assert.InRange((DateTime.Now - monday).TotalDays, 6, 13);

        Assert.Equal(string.Empty, db.TimeStamp("unknown"));
    }
}
