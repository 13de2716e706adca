using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    private static GameObject Spawn(GameplayController game, string name, Vector3 position)
    {
        return Play.Put(game.levels[3].difficultyStates[1].enemies.First(e => e.name == name), position, game);
    }

    [Fact]
    public void AShotEnemyDiesGivesItsBonusAndTheGuideMaySpeak()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        game.speechChance = 1f;
        var enemy = Spawn(game, "biker", new Vector3(0f, 6f, 0f));
        Play.Do("wait 1");
        var splash = Object.Instantiate(game.player.GetComponent<PlayerController>().splash, enemy.transform.position, Quaternion.identity);
        splash.GetComponent<DamageBringer>().amount = 5;
        Play.Do("wait 0.1");
        Assert.Null(enemy.GetComponent<BasicEnemyAI>());
        var shown = Play.Do("show");
        Assert.Contains("textScore: 100", shown);
        Assert.Contains("LegrethaTalk: appear", shown);
        var talk = GameObject.Find("LegrethaTalk");
        Play.Do("wait 0.5");
        Assert.Contains(talk.GetComponent<AudioSource>().played, clip => game.messageGirlTalk.GetComponent<LegrethaTalk>().speech.Contains(clip));
        Play.Do("wait 3");
        Assert.Null(GameObject.Find("LegrethaTalk"));
        Assert.True(enemy == null);
    }

    [Fact]
    public void AShortParabolicThrowLastsItsMinimalAirTime()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var spear = Object.Instantiate(game.levels[3].difficultyStates[1].enemies.First(e => e.name == "spearman").GetComponent<BasicEnemyAI>().projectile);
        var spearThrow = spear.GetComponent<ParabolicProjectile>();
        var target = new Vector3(1f, 6f, 0f);
        spearThrow.Setup(game, new Vector3(-1f, 6f, 0f), target);
        Play.Do("wait 0.7");
        Assert.True(Vector3.Distance(spearThrow.projectile.transform.position, target) > 0.5f);
        Play.Do("wait 0.4");
        Assert.True(Vector3.Distance(spearThrow.projectile.transform.position, target) < 0.5f);
    }

    [Fact]
    public void ADamagedVehicleWithNoSmokeChanceNeverSmokes()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var car = Spawn(game, "car", new Vector3(0f, 8f, 0f));
        var smoke = car.GetComponent<VehicleDoSmoke>();
        smoke.probability = 0;
        smoke.updateInterval = 0f;
        Play.Do("wait 0.1");
        car.GetComponent<LivesContainer>().ApplyDamage(1);
        // A smoke lasts half a second, so looking every tenth of a second finds each one.
        for (int i = 0; i < 200; i++)
        {
            Play.Do("wait 0.1");
            Assert.Null(car.transform.Find("smoke(Clone)"));
        }
        smoke.probability = 100;
        Play.Do("wait 0.1");
        Assert.NotNull(car.transform.Find("smoke(Clone)"));
    }
}
