/*
 * Checks lane changes of the player's BasicMovement in an immortal level 1, both when called
 * directly and when an obstacle causes them.
 */
using UnityEngine;
using Xunit;

public class MovementTests
{
    [Fact]
    public void ABounceReturnsTheLaneStepItStarted()
    {
        Play.Level(1, immortal: true);
        var move = GameObject.Find("player(Clone)").GetComponent<BasicMovement>();
        var before = move.NextLane();
        // The returned step must be non-zero and equal the change in the lane's integer value.
        int step = move.BounceToAnotherLane();
        Assert.NotEqual(0, step);
        Assert.Equal((int)move.NextLane() - (int)before, step);
        // While that bounce goes on, the next one is blocked and moves nothing.
        before = move.NextLane();
        Assert.Equal(0, move.BounceToRandomLane());
        Assert.Equal(before, move.NextLane());
    }

    [Fact]
    public void OilSendsThePlayerIntoAnotherLaneWithTheMatchingAnimation()
    {
        for (int seed = 1; seed <= 3; seed++)
        {
            Play.Start("Menu", seed);
            var game = Play.Level(1, immortal: true);
            var player = game.Player();
            // The first obstacle of level 1's first difficulty state is placed on the player, so
            // it hits within the next 0.1 seconds.
            var oil = Object.Instantiate(game.levels[1].difficultyStates[0].obstacles[0], player.transform.position, Quaternion.identity);
            oil.GetComponent<Obstacle>().Setup(BasicMovement.Lane.Two, game);
            Play.Do("wait 0.1");
            var lane = player.GetComponent<BasicMovement>().NextLane();
            // Lane One must show the up animation, lane Three the down animation, and any other
            // lane the mess animation.
            var expected = lane == BasicMovement.Lane.One ? "up" : lane == BasicMovement.Lane.Three ? "down" : "mess";
            Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(expected), "seed " + seed + ": " + expected);
            Play.Do("wait 1");
            Assert.False(player.GetComponent<BasicMovement>().IsBouncing());
        }
    }
}
