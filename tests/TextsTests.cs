/*
 * Checks the language texts: the JSON tables in src/Resources/Lang against the keys the C# sources
 * read, and how the running scene switches language. The first test finds keys by scanning source
 * text with regular expressions, so it sees only keys written as string literals inside TEXT[...].
 * The other tests start a scene, switch language by command or through the device culture, and
 * compare the shown labels with the tables read from disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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

    /// <summary>
    /// Reads one language table as a flat string map; a missing file or a non-string value makes
    /// the read or the deserializer throw, which fails the test.
    /// </summary>
    static Dictionary<string, string> Texts(string code) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Repo(), "src", "Resources", "Lang", code + ".json")));

    [Fact]
    public void EveryKeyTheScriptsReadIsInAllThreeLanguages()
    {
        var en = Texts("en");
        // Joins every .cs file directly in src into one string; GetFiles without a search option
        // does not look into subfolders.
        string src = string.Concat(Directory.GetFiles(Path.Combine(Repo(), "src"), "*.cs").Select(File.ReadAllText));
        // Captures the key of each TEXT["key"] index, so TEXT["week"] gives week; OPPTEXT["key"]
        // matches too, since the pattern has no start boundary.
        var used = Regex.Matches(src, "TEXT\\s*\\[\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value).Distinct().ToList();
        // Placeholders the code replaces (user name, points, rank) must be in the text it replaces them in.
        var holes = Regex.Matches(src, "TEXT\\s*\\[\\s*\"([^\"]+)\"\\s*\\]\\s*\\.Replace\\s*\\(\\s*\"(§_(USERNAME|POINTS|RANK)_§)\"")
            .Select(m => (key: m.Groups[1].Value, hole: m.Groups[2].Value)).Distinct().ToList();
        // Both lists must be non-empty, so a pattern that stops matching cannot let the checks
        // below pass with nothing to check.
        Assert.NotEmpty(holes);
        Assert.NotEmpty(used);
        Assert.DoesNotContain(used, k => !en.ContainsKey(k));

        string[] actions = { "challenge_friend", "remove_friend", "turn_vip", "get_new_tile", "continue", "start_playing", "this_game",
            "all_finnished", "review_game", "upgrade", "restart_quency", "close", "ok", "try_again", "share_achivement" };
        foreach (string code in new[] { "en", "da", "nl" })
        {
            var t = Texts(code);
            // Every language has exactly the English key set, so any key found in en is also in da
            // and nl.
            Assert.Equal(en.Keys.OrderBy(k => k), t.Keys.OrderBy(k => k));
            // PopAction matches button labels against these texts, so each must reach its own branch.
            Assert.Equal(actions.Length, actions.Select(k => t[k].ToUpperInvariant()).Distinct().Count());
            // GSManager makes the month and year headlines by swapping the week text inside week_rank.
            Assert.Contains(t["week"], t["week_rank"]);
            Assert.DoesNotContain(holes, h => !t[h.key].Contains(h.hole));
        }
    }

    [Fact]
    public void ALanguageSwitchChangesTheLabelsAndAnUnknownCodeShowsEnglish()
    {
        var da = Texts("da");
        var en = Texts("en");
        var nl = Texts("nl");
        TestScene.Start();
        // Drains start-up's requests so the later TakeSent holds only what the language switch
        // sent.
        GameSparks.Backend.TakeSent();

        TestScene.Run("call LangCtrl UserChangeLang da");
        TestScene.Run("call MenuCtrl OpenMenu profileMenu");
        TestScene.Run("wait 1");
        string screen = TestScene.Run("show");
        Assert.Contains("Header/txtToday: " + da["today"], screen);
        Assert.Contains("Header/newgame: " + da["start_new_game"].ToUpper(), screen);
        Assert.Contains("profileMenu/settings: " + da["settings"].ToUpper(), screen);
        Assert.Equal("da", DBData.Get.player.language);
        Assert.Contains(GameSparks.Backend.TakeSent(), r => r.Contains("updateLanguage") && r.Contains("\"da\""));

        // There is no fr table, so the texts fall back to English, both for the header label and
        // for week_rank.
        TestScene.Run("call LangCtrl UserChangeLang fr");
        Assert.Contains("Header/txtToday: " + en["today"], TestScene.Run("show"));
        Assert.Equal(en["week_rank"], LangCtrl.TEXT["week_rank"]);

        // The opponent's texts load on their own and fall back the same way.
        TestScene.Run("call LangCtrl GetOppLanguage nl");
        Assert.Equal(nl["new_message"], LangCtrl.OPPTEXT["new_message"]);
        // Loading the opponent's language leaves the player's own TEXT in English.
        Assert.Equal(en["new_message"], LangCtrl.TEXT["new_message"]);
        TestScene.Run("call LangCtrl GetOppLanguage xx");
        Assert.Equal(en["new_message"], LangCtrl.OPPTEXT["new_message"]);
    }

    [Fact]
    public void BeforeSignInTheTextsFollowTheDeviceLanguage()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // The culture is changed only around the start and restored in finally, so later tests
            // keep the machine's culture; start-up reads the device language while the change is
            // in place.
            CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
            TestScene.StartSignedOut();
        }
        finally { CultureInfo.CurrentCulture = culture; }

        // The nl-NL culture gives the country code NL.
        Assert.Equal("NL", LangCtrl.currCountry);
        Assert.Contains("gameIntro/btnBObj/btnBText2: " + Texts("nl")["login"].ToUpper(), TestScene.Run("show"));
    }
}
