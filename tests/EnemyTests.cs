/*
 * Runs enemies and their projectiles through real frames of a started level and checks what
 * follows. Play.Level starts the run, Play.Put places a prefab, and Play.Do advances time with
 * "wait" or returns the displayed texts with "show", so each check comes after the waits it
 * depends on. Every enemy and projectile prefab is taken from the second difficulty state of
 * levels[3], whatever level Play.Level started.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    /// <summary>
    /// First throws if no enemy in that list has this name.
    /// </summary>
    private static GameObject Spawn(GameplayController game, string name, Vector3 position)
    {
        return Play.Put(game.levels[3].difficultyStates[1].enemies.First(e => e.name == name), position, game);
    }

    [Fact]
    public void AShotEnemyDiesGivesItsBonusAndTheGuideMaySpeak()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        // With a chance of 1 the guide's talk is expected after this kill every time, not by luck.
        game.speechChance = 1f;
        var enemy = Spawn(game, "biker", new Vector3(0f, 6f, 0f));
        Play.Do("wait 1");
        // The player's splash is dropped onto the enemy with its damage raised to 5, which the
        // asserts below expect to kill it within 0.1 s.
        var splash = Object.Instantiate(game.player.GetComponent<PlayerController>().splash, enemy.transform.position, Quaternion.identity);
        splash.GetComponent<DamageBringer>().amount = 5;
        Play.Do("wait 0.1");
        // The kill shows first as the loss of the AI component; the object itself is only expected
        // gone 3.5 s later, at the last assert.
        Assert.Null(enemy.GetComponent<BasicEnemyAI>());
        var shown = Play.Do("show");
        Assert.Contains("textScore: 100", shown);
        Assert.Contains("LegrethaTalk: appear", shown);
        var talk = GameObject.Find("LegrethaTalk");
        Play.Do("wait 0.5");
        // Passes if any clip the guide's AudioSource played is in the speech list of the talk
        // prefab.
        Assert.Contains(talk.GetComponent<AudioSource>().played, clip => game.messageGirlTalk.GetComponent<LegrethaTalk>().speech.Contains(clip));
        Play.Do("wait 3");
        Assert.Null(GameObject.Find("LegrethaTalk"));
        Assert.True(enemy == null);
    }

    private static GameObject Projectile(GameplayController game, string enemy)
    {
        // A fresh copy that no enemy threw; its Setup call gives it a start and a target.
        return Object.Instantiate(game.levels[3].difficultyStates[1].enemies.First(e => e.name == enemy).GetComponent<BasicEnemyAI>().projectile);
    }

    [Fact]
    public void AShortParabolicThrowLastsItsMinimalAirTimeAndThrowsStraightDownLand()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var spearThrow = Projectile(game, "spearman").GetComponent<ParabolicProjectile>();
        var target = new Vector3(1f, 6f, 0f);
        spearThrow.Setup(game, new Vector3(-1f, 6f, 0f), target);
        // With no span to arc over, a throw straight down still lands.
        var drop = Projectile(game, "spearman").GetComponent<ParabolicProjectile>();
        drop.Setup(game, new Vector3(3f, 6f, 0f), new Vector3(3f, 4f, 0f));
        var grenade = Projectile(game, "thrower");
        grenade.GetComponent<ExplodableParabolicProjectile>().Setup(game, new Vector3(5f, 6f, 0f), new Vector3(5f, 4f, 0f));
        // The two waits bound the spear's 2-unit flight: still in the air at 0.7 s, landed by 1.1
        // s.
        Play.Do("wait 0.7");
        Assert.True(Vector3.Distance(spearThrow.projectile.transform.position, target) > 0.5f);
        Play.Do("wait 0.4");
        Assert.True(Vector3.Distance(spearThrow.projectile.transform.position, target) < 0.5f);
        Assert.True(Mathf.Abs(drop.projectile.transform.position.y - 4f) < 0.5f);
        Play.Do("wait 0.4");
        Assert.True(grenade == null);
    }

    [Fact]
    public void EverySpearStuckInTheCarDropsWhenItDies()
    {
        // Not immortal, so the Kill call below can end the car.
        var game = Play.Level(1, quiet: true);
        var player = game.Player();
        Play.Do("wait 3");
        var spears = new[] { Projectile(game, "spearman"), Projectile(game, "spearman") };
        foreach (var spear in spears)
            spear.GetComponent<ParabolicProjectile>().Setup(game, player.transform.position + new Vector3(4f, 0f, 0f), player.transform.position);
        Play.Do("wait 1.1");
        // A stuck spear is parented to the car and moves with it until the car dies.
        Assert.All(spears, spear => Assert.Equal(player.transform, spear.transform.parent));
        player.GetComponent<LivesContainer>().Kill();
        Play.Do("wait 0.1");
        Assert.All(spears, spear => Assert.Null(spear.transform.parent));
    }

    [Fact]
    public void ADamagedVehicleWithNoSmokeChanceNeverSmokes()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var car = Spawn(game, "car", new Vector3(0f, 8f, 0f));
        var smoke = car.GetComponent<VehicleDoSmoke>();
        // Probability 0 with a zero interval makes the smoke roll fail on every check.
        smoke.probability = 0;
        smoke.updateInterval = 0f;
        Play.Do("wait 0.1");
        car.GetComponent<LivesContainer>().ApplyDamage(1);
        // A smoke lasts half a second, so looking every tenth of a second finds each one.
        for (int i = 0; i < 200; i++)
        {
            Play.Do("wait 0.1");
            // Instantiate names a copy after its prefab with "(Clone)" added; the smoke is looked
            // for among the car's children.
            Assert.Null(car.transform.Find("smoke(Clone)"));
        }
        // At 100 the next check, within 0.1 s, spawns smoke.
        smoke.probability = 100;
        Play.Do("wait 0.1");
        Assert.NotNull(car.transform.Find("smoke(Clone)"));
    }
}
