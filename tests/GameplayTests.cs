using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameplayTests
{
    private static int Count(string name) => Object.FindObjectsOfType(typeof(GameObject)).Count(o => o.name == name);

    [Fact]
    public void SpawnRollsKeepToTheirProbabilitiesAndTheEnemyCap()
    {
        var game = Play.Level(1, immortal: true, quiet: true);
        var spawn = typeof(GameplayController).GetMethod("SpawnEnemiesAndObstacles", BindingFlags.NonPublic | BindingFlags.Instance);
        var prevTime = typeof(GameplayController).GetField("prevTime", BindingFlags.NonPublic | BindingFlags.Instance);
        var state = game.levels[3].difficultyStates[0];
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
                prevTime.SetValue(game, -10f);
                spawn.Invoke(game, new object[] { stage });
            }
        }
        // The cap of 0 stops the enemy that an empty road forces, yet the bonus is rolled; every
        // roll below the bonuses' sum spawns one; probabilities of 0 never pass.
        Roll(500);
        Assert.Equal(0, Count("car(Clone)"));
        Assert.Equal(500, Count("fuel(Clone)") + Count("ammo(Clone)"));
        stage.maximumEnemiesCount = 100;
        Roll(500);
        Assert.Equal(1, Count("car(Clone)"));
        Assert.Empty(game.Obstacles());
        Assert.Equal(0, Engine.errors);
    }
}
