using UnityEngine;
using Unity.MLAgents;
using Xunit;
using static Play;

/// <summary>The particle channel to the trainer stand-in, and the rewards taken from its answers.</summary>
public class RewardTests
{
    [Fact]
    public void DigSendsTheParticlesAndAddsMinusTheAnswerOnEveryStep()
    {
        var scene = Scenes.Build("dig");
        var agent = scene.agent.GetComponent<Agent>();
        // Frame 3 is the first action; its positions are answered at the start of frame 4.
        Frames(3);
        Assert.Equal(0f, agent.GetCumulativeReward());
        float answer = MeanDistanceFromCentroid();
        Assert.True(answer > 0);
        Frames(1);
        Assert.Equal(-answer, agent.GetCumulativeReward(), 5);
        Frames(1);
        Assert.Equal(-2 * answer, agent.GetCumulativeReward(), 5);
    }

    [Theory]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void TheRewardIsAskedForOnceEverySpawnRewardHzStepsAndTheLastIsAddedOnEach(string name)
    {
        var scene = Scenes.Build(name);
        var agent = scene.agent.GetComponent<Agent>();
        // Frame 3 sends and reads 0, as nothing has been answered yet; frame 13 reads that answer.
        Frames(12);
        Assert.Equal(0f, agent.GetCumulativeReward());
        float first = MeanDistanceFromCentroid();
        Frames(1);
        Assert.Equal(-first, agent.GetCumulativeReward(), 5);

        Particles()[0].transform.position += new Vector3(1, 0, 0);
        float second = MeanDistanceFromCentroid();
        // Frame 23 sends the moved particle but reads the answer to frame 13; frame 33 reads it.
        Frames(19);
        Assert.Equal(-20 * first, agent.GetCumulativeReward(), 4);
        Frames(1);
        Assert.Equal(-20 * first - second, agent.GetCumulativeReward(), 4);
    }

    [Theory]
    [InlineData("dig")]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void AReloadedSceneRegistersItsChannelAgainAndIsAnswered(string name)
    {
        Scenes.Build(name);
        Frames(3);
        var agent = Scenes.Build(name).agent.GetComponent<Agent>();
        Frames(13);
        Assert.True(agent.GetCumulativeReward() < 0);
    }
}
