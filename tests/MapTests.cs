/*
 * Opens the map with chosen saved progress and checks its story dialog, the level the play button
 * starts, the restart offered at the end and the upgrade screen. OpenMap writes PlayerPrefs
 * between starting the title scene and starting the map; Play.Do then clicks buttons by name and
 * waits, and the asserts read texts, PlayerPrefs, static GameplayController fields and analytics
 * events.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Each key is written before the map starts, so the map opens with it as saved progress.
    /// </summary>
    private static void OpenMap(params (string key, int value)[] saved)
    {
        Play.Start("Title");
        foreach (var (key, value) in saved)
            PlayerPrefs.SetInt(key, value);
        Host.Start("Map");
    }

    [Fact]
    public void TheDialogLeadsToPlayingTheFirstUnclearedLevelAndBackLeadsToTheMenu()
    {
        OpenMap(("Level0", 1));
        Assert.Equal("Raiders hold the old highway.", Play.Text("dialogText"));
        Assert.NotNull(GameObject.Find("comicImage"));
        Play.Do("click buttonNext");
        Assert.Equal("Then we clear it.", Play.Text("dialogText"));
        // The reply line is aligned to the right.
        Assert.Equal(TextAnchor.MiddleRight, Play.Find<Text>("dialogText").alignment);
        Play.Do("click buttonNext");
        Assert.Null(GameObject.Find("windowDialog"));
        Play.Do("click buttonPlay", "wait 1");
        Assert.Equal("Gameplay", Play.Scene);
        // With Level0 cleared, the play button opens level 4 in story mode.
        Assert.Equal(4, GameplayController.levelID);
        Assert.Equal(GameplayController.GameMode.Story, GameplayController.mode);

        // With no keys passed, the map opens on the greeting.
        OpenMap();
        Assert.Equal("Welcome to the road. I am your guide.", Play.Text("dialogText"));
        Play.Do("click buttonBack", "wait 1");
        Assert.Equal("Menu", Play.Scene);
    }

    [Fact]
    public void WithEveryLevelClearedTheEndOffersARestartThatClearsThem()
    {
        OpenMap(("Level0", 1), ("Level4", 1));
        Assert.Equal("The road is free. Thank you, driver.", Play.Text("dialogText"));
        Play.Do("click buttonNext");
        Assert.Null(GameObject.Find("buttonPlay"));
        Play.Do("click buttonRestart", "wait 1");
        // The default of 1 in GetInt means a missing key would fail, so both keys must be saved as
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Level0", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("Level4", 1));
        Assert.Equal("Gameplay", Play.Scene);
        Assert.Equal(0, GameplayController.levelID);
    }

    [Fact]
    public void TheUpgradeScreenBuysWhatTheGearsPayForRefusesTheRestAndGoesBack()
    {
        OpenMap(("Level0", 1), ("Gears", 100));
        Play.Do("click buttonNext", "click buttonNext", "click buttonUpgrade", "wait 0.1");
        Assert.Null(GameObject.Find("UI Canvas"));
        // Before any upgrade the next one costs 30 and adds 10 health.
        Assert.Equal("30", Play.Text("cost"));
        Assert.Equal("+10", Play.Text("healthInc"));

        // A second click before the upgrade's animation ends is charged the next level's cost.
        Play.Do("click buttonUpgrade", "click buttonUpgrade", "wait 0.6");
        // 100 - 30 = 70: only the first click is paid, and the next cost of 80 is more than 70.
        Assert.Equal(70, PlayerPrefs.GetInt("Gears"));
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerLevel"));
        Assert.Equal("40", Play.Text("health"));
        Assert.Equal("80", Play.Text("cost"));
        Assert.Equal("Yes", Play.Text("armorInc"));
        // The analytics event gives level 2 while PlayerLevel is saved as 1.
        Assert.Contains(UnityEngine.Analytics.Analytics.events, e => e.name == "Upgrade" && (int)e.data["level"] == 2);

        // With 70 gears against a cost of 80 the upgrade is refused: gears and level stay, and the
        // last sound played is unavailableSound.
        Play.Do("click buttonUpgrade", "wait 0.6");
        Assert.Equal(70, PlayerPrefs.GetInt("Gears"));
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerLevel"));
        var upgrade = Object.FindObjectOfType<UpgradeController>();
        Assert.Equal(upgrade.unavailableSound, upgrade.GetComponent<AudioSource>().played[^1]);

        Play.Do("click buttonBack", "wait 0.1");
        Assert.Null(Object.FindObjectOfType<UpgradeController>());
        // Back removes the upgrade screen, and the map's gears total shows the 70 left.
        Assert.Equal("70", GameObject.Find("gears total").transform.Find("text").GetComponent<Text>().text);
    }
}
