/*
 * Drives the menu end to end through Play and Host, checking scene names, PlayerPrefs, UI objects
 * and the host's printed output. Play.Start wipes saved values and resets the engine, while
 * Host.Start only reloads a scene, so tests that call Host.Start partway through check what
 * survives a restart.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void TheTitleFadesIntoTheMenuAfterThreeSeconds()
    {
        Play.Start("Title");
        // The title still shows at 2.5 seconds and has switched by 3.5, so the change falls in
        // that one-second window.
        Play.Do("wait 2.5");
        Assert.Equal("Title", Play.Scene);
        Play.Do("wait 1");
        Assert.Equal("Menu", Play.Scene);
    }

    [Fact]
    public void TheMenuReopensOnTheLastPanel()
    {
        Play.Start("Menu");
        Play.Do("click buttonArcade");
        Assert.Equal(1, PlayerPrefs.GetInt("MenuState"));
        // Host.Start reloads the menu without clearing PlayerPrefs, so the saved MenuState decides
        // which panel opens.
        Host.Start("Menu");
        Assert.Contains("MenuController: ToArcade", Play.Do("show"));
        Assert.Contains("MenuController: ToStory", Play.Do("click buttonStory", "show"));
        Assert.Equal(0, PlayerPrefs.GetInt("MenuState"));
    }

    [Fact]
    public void StoryStartsWithTheTutorialAndGoesToTheMapOnceItIsCleared()
    {
        Play.Start("Menu");
        Assert.NotNull(GameObject.Find("arrowTutor"));
        Play.Do("click buttonStoryPlay", "wait 1");
        Assert.Equal("Gameplay", Play.Scene);
        Assert.Equal(GameplayController.GameMode.Story, GameplayController.mode);
        Assert.Equal(0, GameplayController.levelID);
        Assert.Contains("Tutor1Text: Press Up or Down", Play.Do("show"));
        // Forty seconds lets the tutorial level end on its own, and clearing it saves Level0 as 1.
        Play.Do("wait 40");
        Assert.Equal("Map", Play.Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("Level0"));
        // With Level0 saved, the same story button now leads to the map again instead of the
        // tutorial.
        Play.Do("click buttonBack", "wait 1", "click buttonStoryPlay", "wait 1");
        Assert.Equal("Map", Play.Scene);
    }

    [Fact]
    public void ArcadeStartsTheLevelOfTheChosenDifficultyAndMultipliesTheScore()
    {
        // Each tuple pairs a saved difficulty with the level it must start and its score factor:
        // difficulty 0 starts level 3 at double score, and difficulty 2 starts level 1 at plain
        // score.
        foreach (var (difficulty, level, factor) in new[] { (0, 3, 2f), (1, 2, 1.5f), (2, 1, 1f) })
        {
            Play.Start("Menu");
            PlayerPrefs.SetInt("Difficulty", difficulty);
            // A best score of a million keeps the run from setting a record, so the hint text is
            // fixed.
            PlayerPrefs.SetInt("BestScore", 1000000);
            Play.Do("click buttonArcadePlay", "wait 1");
            Assert.Equal(level, GameplayController.levelID);
            var game = Object.FindObjectOfType<GameplayController>();
            game.ApplyScore(1000, Vector3.zero);
            Play.Crash(game);
            // The game over text is split on spaces: index 0 is the base score, 2 the factor and 4
            // the total. With factor 1.5 and base 1001, the total must be 1501, since the int cast
            // drops the fraction.
            var score = Play.Text("textGOScore").Split(' ');
            Assert.Equal(factor.ToString(), score[2]);
            Assert.Equal((int)(int.Parse(score[0]) * factor), int.Parse(score[4]));
            Assert.Equal("You did not beat your record.", Play.Text("textGOHint"));
        }
    }

    [Fact]
    public void TheDifficultySwitchMovesBackAndForthAndIsSaved()
    {
        Play.Start("Menu");
        var handle = GameObject.Find("switchHandle").GetComponent<RectTransform>();
        // Each click flips the difficulty: the handle sits at y 60 for difficulty 0 and at 0 for
        // difficulty 1, and the active label turns red.
        foreach (var (difficulty, y, label) in new[] { (1, 0f, "labelNormal"), (0, 60f, "labelHard"), (1, 0f, "labelNormal") })
        {
            Play.Do("click switchHandle", "wait 1");
            Assert.Equal(difficulty, PlayerPrefs.GetInt("Difficulty"));
            Assert.Equal(y, handle.anchoredPosition.y);
            Assert.Equal(Color.red, Play.Find<Text>(label).color);
        }
    }

    [Fact]
    public void SoundAndFullscreenOptionsApplyAndSoundIsRemembered()
    {
        Play.Start("Menu");
        // The sound toggle saves Sound as 0. The default of 1 in the next check makes a missing
        // key fail.
        Assert.Contains("Screen: 1920x1080 fullscreen, sound paused", Play.Do("toggle toggleSound", "toggle toggleFullscreen", "show"));
        Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
        Host.Start("Menu");
        Assert.Contains("toggleSound: off", Play.Do("show"));
    }

    [Fact]
    public void AFirstRunSuggestsAGeneratedNameThatCanBeRenamed()
    {
        Play.Start("Menu");
        var suggested = Play.Text("labelName");
        Assert.Matches("^[A-Z][a-z]{3,}$", suggested);
        Assert.Equal(suggested, Play.Find<InputField>("modalInput").text);
        Play.Do("type modalInput Ada Lane", "click modalOk");
        Assert.Equal("Ada Lane", PlayerPrefs.GetString("Name"));
        Assert.Equal("Ada Lane", Play.Text("labelName"));
        // Once the name is saved, the window closes, and reloading with that name does not reopen
        // it.
        Assert.Null(GameObject.Find("modalWindow"));
        Host.Start("Menu");
        Assert.Equal("Ada Lane", Play.Text("labelName"));
        Assert.Null(GameObject.Find("modalWindow"));
    }

    [Fact]
    public void TheLeaderboardHighlightsThePlayersRowOrAddsItUnranked()
    {
        Play.Start("Menu");
        dreamloLeaderBoard.GetSceneDreamloLeaderboard().AddScore("Top Rider", 9000000);
        dreamloLeaderBoard.GetSceneDreamloLeaderboard().AddScore("Top Rider", 10);
        foreach (var (name, rank) in new[] { ("Top Rider", "1."), ("Nobody Yet", "") })
        {
            PlayerPrefs.SetString("Name", name);
            PlayerPrefs.SetInt("BestScore", 42);
            Host.Start("Menu");
                var board = Object.FindObjectOfType<Leaderboard>();
            var names = Enumerable.Range(0, board.tableNames.childCount).Select(i => board.tableNames.GetChild(i).GetComponent<Text>()).ToList();
            Assert.Equal("Top Rider", names[0].text);
            // The player's row is the red one. A listed name shows rank "1." and the board score,
            // and an unlisted name is added with an empty rank and the local best score of 42.
            var row = names.FindIndex(t => t.color.Equals(Color.red));
            Assert.Equal(name, names[row].text);
            Assert.Equal(rank, board.tableRanks.GetChild(row).GetComponent<Text>().text);
            Assert.Equal(rank == "" ? "42" : "9000000", board.tableScore.GetChild(row).GetComponent<Text>().text);
        }
    }

    [Fact]
    public void EscapeQuitsFromTheMenu()
    {
        Play.Start("Menu");
        Assert.False(Host.Run("key Escape", System.IO.TextWriter.Null));
        Assert.True(Application.quitRequested);
    }
}
