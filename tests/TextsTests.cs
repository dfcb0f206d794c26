using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public class TextsTests
{
    // The repository is found from this source file's path, as builds may put the output anywhere.
    static string Repo([CallerFilePath] string file = "") => Path.GetDirectoryName(Path.GetDirectoryName(file));

    static Dictionary<string, string> Texts(string code) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Repo(), "src", "Resources", "Lang", code + ".json")));

    [Fact]
    public void EveryKeyTheScriptsReadIsInAllThreeLanguages()
    {
        var en = Texts("en");
        string src = string.Concat(Directory.GetFiles(Path.Combine(Repo(), "src"), "*.cs").Select(File.ReadAllText));
        var used = Regex.Matches(src, "TEXT\\s*\\[\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value).Distinct().ToList();
        // Placeholders the code replaces (user name, points, rank) must be in the text it replaces them in.
        var holes = Regex.Matches(src, "TEXT\\s*\\[\\s*\"([^\"]+)\"\\s*\\]\\s*\\.Replace\\s*\\(\\s*\"(§_(USERNAME|POINTS|RANK)_§)\"")
            .Select(m => (key: m.Groups[1].Value, hole: m.Groups[2].Value)).Distinct().ToList();
        Assert.NotEmpty(holes);
        Assert.NotEmpty(used);
        Assert.Empty(used.Where(k => !en.ContainsKey(k)));

        string[] actions = { "challenge_friend", "remove_friend", "turn_vip", "get_new_tile", "continue", "start_playing", "this_game",
            "all_finnished", "review_game", "upgrade", "restart_quency", "close", "ok", "try_again", "share_achivement" };
        foreach (string code in new[] { "en", "da", "nl" })
        {
            var t = Texts(code);
            Assert.Equal(en.Keys.OrderBy(k => k), t.Keys.OrderBy(k => k));
            // PopAction matches button labels against these texts, so each must reach its own branch.
            Assert.Equal(actions.Length, actions.Select(k => t[k].ToUpperInvariant()).Distinct().Count());
            // GSManager makes the month and year headlines by swapping the week text inside week_rank.
            Assert.Contains(t["week"], t["week_rank"]);
            Assert.Empty(holes.Where(h => !t[h.key].Contains(h.hole)));
        }
    }
}
