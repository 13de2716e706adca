using UnityEngine;
using Xunit;

public class GameplayTests
{
    [Fact]
    public void SteeringMovesThePlayerToTheLaneAboveOverSeveralFrames()
    {
        Play.Level(1, immortal: true);
        var player = GameObject.Find("player(Clone)").GetComponent<BasicMovement>();
        Assert.Equal(BasicMovement.Lane.Two, player.CurrentLane());
        Play.Do("key UpArrow");
        Assert.True(player.IsMoving());
        Play.Do("wait 1");
        Assert.Equal(BasicMovement.Lane.One, player.CurrentLane());
        Assert.Equal(GameObject.Find("lane 1").transform.position.y + player.WheelsOffset(), player.transform.position.y, 3);
    }
}
