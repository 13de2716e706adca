/*
 * Plays whole runs through the host and checks gameplay from input to saved results. Play.Level
 * starts a run, Play.Do sends "wait", "key", "mouse", "click" and "show" commands, and the asserts
 * read the scene, PlayerPrefs, the recorded analytics events and Engine.errors. The "show" checks
 * use Contains, so a text such as "Debug: Fuel: 9" matches any line that starts that way. Private
 * spawning code is reached by reflection so its rolls can be repeated without waiting.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameplayTests
{
    /// <summary>
    /// Counts every GameObject with exactly this name; copies made by Instantiate carry "(Clone)".
    /// </summary>
    private static int Count(string name) => Object.FindObjectsOfType(typeof(GameObject)).Count(o => o.name == name);

    [Fact]
    public void SpawnRollsKeepToTheirProbabilitiesAndTheEnemyCap()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        // The spawn step and its timer field are private, so reflection reaches them.
        var spawn = typeof(GameplayController).GetMethod("SpawnEnemiesAndObstacles", BindingFlags.NonPublic | BindingFlags.Instance);
        var prevTime = typeof(GameplayController).GetField("prevTime", BindingFlags.NonPublic | BindingFlags.Instance);
        var state = game.levels[3].difficultyStates[0];
        // maximumEnemiesCount is left at the int default of 0, the cap for the first 500 rolls;
        // fuel and ammo at 50 each add up to 100.
        var stage = new LevelDescriptor.DifficultyState
        {
            spawnAtOnceEnemies = 1,
            enemies = new[] { state.enemies[1] },
            obstacles = state.obstacles,
            fuelProbability = 50,
            ammoProbability = 50,
        };
        void Roll(int times)
        {
            for (int i = 0; i < times; i++)
            {
                // Winding prevTime back to -10 before each call lets every call spawn, as the 500
                // bonuses below require.
                prevTime.SetValue(game, -10f);
                spawn.Invoke(game, new object[] { stage });
            }
        }
        // The cap of 0 stops the enemy that an empty road forces, yet the bonus is rolled; every
        // roll below the bonuses' sum spawns one; probabilities of 0 never pass.
        Roll(500);
        Assert.Equal(0, Count("car(Clone)"));
        // 50 + 50 = 100, so each of the 500 rolls spawns one bonus, fuel or ammo.
        Assert.Equal(500, Count("fuel(Clone)") + Count("ammo(Clone)"));
        stage.maximumEnemiesCount = 100;
        Roll(500);
        // One car in 500 rolls: once it is on the road the road is no longer empty, so no enemy is
        // forced again.
        Assert.Equal(1, Count("car(Clone)"));
        Assert.Empty(game.Obstacles());
        Assert.Equal(0, Engine.errors);
    }

    [Fact]
    public void AStoryRunShowsItsHudStagesAndProgressAndItsEndIsSavedBeforeTheMap()
    {
        // Level 4 in story mode; starting it is expected to record a GameStartStory analytics
        // event.
        var game = Play.Level(4, GameplayController.GameMode.Story, immortal: true, quiet: true);
        Assert.Contains(UnityEngine.Analytics.Analytics.events, e => e.name == "GameStartStory");
        var shown = Play.Do("wait 2", "show");
        Assert.Contains("CommonText: Clear the road!", shown);
        Assert.Contains("textSpeed: 10", shown);
        Assert.Contains("Debug: Lives: 3", shown);
        Assert.Contains("Debug: Ammo: 60", shown);
        Assert.Contains("Debug: Fuel: 9", shown);
        Assert.NotNull(GameObject.Find("progression"));
        // The progress marker's x is sampled to compare after 16 more seconds.
        float progress = game.progressionCar.anchoredPosition.x;
        Assert.Contains("CommonText: Trucks ahead!", Play.Do("wait 16", "show"));
        Assert.True(game.progressionCar.anchoredPosition.x > progress + 50f);
        // About 34 s in (2 + 16 + 16) the level is cleared and Level4 is already saved as 1 while
        // the scene is still Gameplay; the Map only follows 6 s later.
        Play.Do("wait 16");
        Assert.Equal(1, PlayerPrefs.GetInt("Level4"));
        Assert.Contains(UnityEngine.Analytics.Analytics.events, e => e.name == "GameFinishStory");
        // The finished car drives off through what is left on the road.
        Play.Put(game.bonusCoin, game.Player().transform.position + new Vector3(2f, 0f, 0f), game);
        Play.Do("wait 6");
        Assert.Equal("Map", Play.Scene);
        Assert.Equal(0, Engine.errors);
    }

    [Fact]
    public void KeysAndTheMouseSteerAndFire()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var move = game.Player().GetComponent<BasicMovement>();
        // Three shots in 0.35 s, three splashes, and ammo from 60 to 57.
        Play.Do("key Space", "wait 0.35");
        Assert.Equal(57, game.Ammo());
        Assert.Equal(3, Count("splash(Clone)"));
        // The pointer's height steers: y 600 ends in lane One; y 10 followed by a DownArrow ends
        // in lane Three.
        Play.Do("mouse 100 600", "wait 1");
        Assert.Equal(BasicMovement.Lane.One, move.CurrentLane());
        Play.Do("mouse 100 10", "wait 1", "key DownArrow", "wait 1");
        Assert.Equal(BasicMovement.Lane.Three, move.CurrentLane());
        // A pointer at x 1000 fires: three more shots take ammo from 57 to 54.
        Play.Do("mouse 1000 300", "wait 0.5");
        Assert.Equal(54, game.Ammo());
    }

    [Fact]
    public void PickupsAddScoreGearsAmmoAndFuel()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        Play.Do("wait 5");
        var player = game.Player().transform.position;
        Play.Put(game.bonusCoin, player, game);
        Play.Put(game.bonusAmmo, player, game);
        // After 5 s the fuel reads as a number starting with 9, which this prefix check accepts,
        // and the fuel pickup brings it to 100%.
        Assert.Contains("Debug: Fuel: 9", Play.Do("show"));
        Play.Put(game.bonusFuel, player, game);
        var shown = Play.Do("wait 0.05", "show");
        Assert.Contains("textScore: 10", shown);
        Assert.Contains("textGears: 1", shown);
        Assert.Contains("Debug: Fuel: 100%", shown);
        // No shots are fired, so one ammo pickup takes ammo from the starting 60 to 75.
        Assert.Equal(75, game.Ammo());
        // Each pickup is taken on contact within 0.05 s; none is left in the scene.
        Assert.Equal(0, Count("coin(Clone)") + Count("fuel(Clone)") + Count("ammo(Clone)"));
    }

    [Fact]
    public void AnEnemyInSightAttacksThePlayer()
    {
        var game = Play.Level(1, quiet: true);
        var player = game.Player();
        // The enemy starts 12 units ahead of the car at the car's height.
        var enemy = Play.Put(game.levels[3].difficultyStates[1].enemies[0], player.transform.position + new Vector3(12f, 0f, 0f), game);
        // An arrow's hit is still heard once the arrow is gone.
        var arrow = Object.Instantiate(enemy.GetComponent<BasicEnemyAI>().projectile);
        var hitSound = arrow.GetComponent<LinearProjectile>().hitSound;
        arrow.GetComponent<LinearProjectile>().Setup(game, player.transform.position + new Vector3(2f, 0f, 0f), player.transform.position);
        Play.Do("wait 0.3");
        Assert.True(arrow == null);
        Assert.Contains(Object.FindObjectsOfType(typeof(AudioSource)), source => ((AudioSource)source).played.Contains(hitSound));
        Play.Do("wait 6");
        // The enemy has come closer than its starting 12 units, and the car has lost at least one
        // of its 3 lives.
        Assert.True(enemy.transform.position.x < player.transform.position.x + 12f);
        Assert.True(player.GetComponent<LivesContainer>().Lives() < 3);
    }

    [Fact]
    public void ObstaclesExplodeIntoBonusesOrWreckTheCar()
    {
        var game = Play.Level(1, quiet: true);
        var obstacles = game.levels[3].difficultyStates[1].obstacles;
        var player = game.Player();
        Play.Do("wait 3");
        // obstacles[2], set in Lane Two 3 units ahead, is destroyed by the Space shot within 0.3 s
        // and leaves one explosion.
        var barrel = Play.Put(obstacles[2], player.transform.position + new Vector3(3f, 0f, 0f), game);
        barrel.GetComponent<Obstacle>().Setup(BasicMovement.Lane.Two, game);
        Play.Do("key Space", "wait 0.3");
        Assert.True(barrel == null);
        Assert.Equal(1, Count("explosion(Clone)"));
        // The bonus it leaves scrolls with the road into the car.
        var pc = player.GetComponent<PlayerController>();
        Assert.Contains(player.GetComponent<AudioSource>().played, clip => clip == pc.coinSound || clip == pc.powerupSound);
        Play.Do("wait 1");
        // obstacles[1] is put right on the car, which is not immortal here, so within 5 s it is
        // wrecked and game over shows.
        var rock = Play.Put(obstacles[1], player.transform.position, game);
        rock.GetComponent<Obstacle>().Setup(BasicMovement.Lane.Two, game);
        Play.Do("wait 5");
        Assert.True(player.GetComponent<LivesContainer>().IsDead());
        Assert.NotNull(GameObject.Find("gameOver"));
    }

    [Fact]
    public void PauseStopsTheRunAndOffersContinueRestartAndBack()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        Play.Do("key Escape");
        Assert.NotNull(GameObject.Find("pause"));
        // The Distance line is kept whole; finding it unchanged after a second shows the run is
        // frozen while paused.
        var distance = Play.Do("show").Split('\n').First(l => l.StartsWith("Debug: Distance"));
        Assert.Contains(distance, Play.Do("wait 1", "show"));
        Play.Do("click buttonPauseContinue", "wait 1");
        Assert.Null(GameObject.Find("pause"));
        Assert.DoesNotContain(distance, Play.Do("show"));
        // Restarting reloads the level: the old controller is destroyed and the time scale is back
        // at 1.
        Play.Do("key Escape", "click buttonPauseRestart", "wait 0.1");
        Assert.True(game == null);
        Assert.Equal(1f, Time.timeScale);
        // The new run, paused again, leads back to the Menu.
        Play.Do("key Escape", "click buttonPauseBack", "wait 1");
        Assert.Equal("Menu", Play.Scene);
    }

    [Fact]
    public void GameOverSavesTheBestScoreAndGearsAndPostsToTheLeaderboard()
    {
        var game = Play.Level(2, quiet: true);
        // These prefs are set after the level starts, yet the game over screen uses them, so it
        // reads them when the run ends.
        PlayerPrefs.SetInt("Difficulty", 1);
        PlayerPrefs.SetInt("Gears", 5);
        PlayerPrefs.SetString("Name", "Game Over Rider");
        game.ApplyScore(40, Vector3.zero);
        game.ApplyGear(3);
        Play.Crash(game);
        // Difficulty 1 gives the 1.5 multiplier: 40 x 1.5 = 60 is saved as best and posted to the
        // leaderboard, while analytics gets the raw 40.
        Assert.Equal("40 x 1.5 = 60", Play.Text("textGOScore"));
        Assert.Equal("You set new record!", Play.Text("textGOHint"));
        // 5 saved gears plus 3 earned in this run make 8.
        Assert.Equal("8", Play.Text("textGOGearsTotal"));
        Assert.Equal(60, PlayerPrefs.GetInt("BestScore"));
        Assert.Equal(8, PlayerPrefs.GetInt("Gears"));
        Assert.Contains(UnityEngine.Analytics.Analytics.events, e => e.name == "GameOverArcade" && (int)e.data["score"] == 40);
        var board = dreamloLeaderBoard.GetSceneDreamloLeaderboard();
        // GetScores must run first: ToListHighToLow only sorts the list that GetScores filled.
        board.GetScores();
        Assert.Contains(board.ToListHighToLow(), row => row.playerName == "Game Over Rider" && row.score == 60);
        // Upgrade closes the game over screen; its Back returns there, and the game over Back
        // leads to the Menu.
        Play.Do("click buttonGOUpgrade", "wait 0.1");
        Assert.Null(GameObject.Find("gameOver"));
        Play.Do("click buttonBack", "wait 0.1", "click buttonGOBack", "wait 1");
        Assert.Equal("Menu", Play.Scene);
    }

    [Fact]
    public void RunningDryBrakesTheCarIntoGameOverAboutAMinuteIn()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        // 0 means not seen yet; the first second at which lowFuel exists is stored.
        float lowFuelAt = 0f;
        // Ends at game over or after 120 s so the loop cannot run on forever.
        while (!GameObject.Find("gameOver") && Time.timeSinceLevelLoad < 120f)
        {
            Play.Do("wait 1");
            if (lowFuelAt == 0f && GameObject.Find("lowFuel"))
                lowFuelAt = Time.timeSinceLevelLoad;
        }
        // Out of fuel, the speed arrow is red and the speed reads 0 km/h.
        Assert.Equal(Color.red, game.arrowSpeed.color);
        // Low fuel first shows between 30 and 70 s, and game over between 45 and 90 s.
        Assert.InRange(lowFuelAt, 30f, 70f);
        Assert.InRange(Time.timeSinceLevelLoad, 45f, 90f);
        Assert.Contains("Debug: Speed: 0km/h", Play.Do("show"));
    }

    [Fact]
    public void AFinishedArcadeLevelThatRunsDryCreditsItsGearsOnce()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        // Every stage of levels[1] is cut to a distance of 50 so the level finishes well before
        // the fuel runs dry and ends the run.
        for (int i = 0; i < game.levels[1].difficultyStates.Length; i++)
            game.levels[1].difficultyStates[i].durationDistance = 50;
        game.ApplyGear(4);
        while (!GameObject.Find("gameOver") && Time.timeSinceLevelLoad < 120f)
            Play.Do("wait 1");
        Assert.Contains(UnityEngine.Analytics.Analytics.events, e => e.name == "GameFinishStory");
        // Four gears earned, four shown and saved: finishing and then running dry do not each add
        // them.
        Assert.Equal("4", Play.Text("textGOGearsTotal"));
        Assert.Equal(4, PlayerPrefs.GetInt("Gears"));
    }

    [Fact]
    public void TheBackgroundScrollsWithTheRoadAndSpawnsDecorations()
    {
        Play.Level(1, immortal: true, quiet: true);
        var bg = Object.FindObjectOfType<BackgroundController>();
        // The scroll is read from the material's _UVOffsetX float through its property id.
        int offset = Shader.PropertyToID("_UVOffsetX");
        Play.Do("wait 10");
        float road = bg.roadLayer.material.GetFloat(offset);
        Assert.True(road > 1f);
        // The sky's offset is skyLayerKoeff times the road's, checked to 3 decimal places.
        Assert.Equal(road * bg.skyLayerKoeff, bg.skyLayer.material.GetFloat(offset), 3);
        var bush = GameObject.Find("bush(Clone)").transform;
        float x = bush.position.x;
        Play.Do("wait 0.5");
        // The bush moves to lower x as the road scrolls.
        Assert.True(bush.position.x < x);
    }

    [Fact]
    public void RammingDamageIsHalfTheWeaponDamageRoundedToEvenAndAtLeastOneAndHitsOnce()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var player = game.Player().GetComponent<PlayerController>();
        // An enemy met while steering is hurt once, not again on the next frame of the contact.
        var biker = Play.Put(game.levels[3].difficultyStates[1].enemies[0], new Vector3(0f, 6f, 0f), game);
        // The biker is moved onto the car 0.13 s after UpArrow, while the car is still steering,
        // and after 0.1 s of contact it has 1 life left.
        Play.Do("wait 0.6", "key UpArrow", "wait 0.13");
        biker.transform.position = new Vector3(player.transform.position.x, 0f, 0f);
        Play.Do("wait 0.1");
        Assert.Equal(1, biker.GetComponent<LivesContainer>().Lives());
        // Each pair matches half the weapon damage rounded to even, at least 1: 1 gives 0.5,
        // rounded to 0, raised to 1; 3 gives 1.5 to 2; 5 gives 2.5 to 2; 7 gives 3.5 to 4.
        foreach (var (weapon, damage) in new[] { (1, 1), (3, 2), (5, 2), (7, 4) })
        {
            player.carLevels[0].weaponDamage = weapon;
            Assert.Equal(damage, player.GetCollisionDamage());
        }
    }
}
