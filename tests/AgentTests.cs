/*
 * Builds each example scene by name and steps it with Play's Frames and Hold while keys are held.
 * It then checks the agent's start, the limits that stop it on each axis, its velocity, its
 * observation vector and the particle pile. Hold reads the position after a key is held and then
 * released for one frame, so each expected value is where a limit stops the agent. Three tests
 * raise agentRunSpeed to 10 so that the holds reach those limits within their frame counts.
 */
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Xunit;
using static Play;

/// <summary>The agents' episodes, moves, clamps, keys and observations.</summary>
public class AgentTests
{
    [Fact]
    public void DigStartsAtOneOneOneSpawnsThePileAndDigsWithinItsHeight()
    {
        var scene = Scenes.Build("dig");
        Frames(2);
        // After two frames the agent stands at (1, 1, 1) and the pile holds 16 particles, the 4 ×
        // 4 count the other tests also expect.
        Near(new Vector3(1, 1, 1), scene.agent.transform.position);
        Assert.Equal(16, Particles().Length);

        // The first action clamps x and z to the ground's bounds times the margin (0.75 × 0.5).
        Frames(1, KeyCode.J);
        Near(new Vector3(0.375f, 1.04f, 0.375f), scene.agent.transform.position);
        // J held for a single frame already stops y at 1, down from 1.04. K held for 55 frames
        // stops it at -1. These are the dig scene's vertical limits.
        Assert.Equal(1f, Hold(scene, KeyCode.J, 1).y, 4);
        Assert.Equal(-1f, Hold(scene, KeyCode.K, 55).y, 4);
    }

    [Fact]
    public void GatherStartsOverTheGroundAndKeepsWithinItsClamps()
    {
        var scene = Scenes.Build("gather");
        var controller = (Gather.GatherEnvController)scene.controller;
        Frames(1);
        var start = scene.agent.transform.position;
        Assert.Equal(0.7f, start.y, 4);
        // The first pass checks the real spawn. The other 199 passes draw positions from
        // GetRandomPos(0.7f), and each must stay within ±0.375, which is 0.75 × 0.5.
        for (int i = 0; i < 200; i++, start = controller.GetRandomPos(0.7f))
        {
            Assert.InRange(start.x, -0.375f, 0.375f);
            Assert.InRange(start.z, -0.375f, 0.375f);
        }

        Frames(1);
        controller.agentRunSpeed = 10f;
        // The gather limits are y from 0 up to 1.2, and x and z at ±0.75 × 2.2 = ±1.65. D raises x
        // and S lowers z.
        Assert.Equal(0f, Hold(scene, KeyCode.K, 5).y, 4);
        Assert.Equal(1.2f, Hold(scene, KeyCode.J, 8).y, 4);
        Assert.Equal(0.75f * 2.2f, Hold(scene, KeyCode.D, 12).x, 4);
        Assert.Equal(-0.75f * 2.2f, Hold(scene, KeyCode.S, 12).z, 4);
    }

    [Fact]
    public void PourSpawnsThePileAtTheAgentAndKeepsItsNarrowHeight()
    {
        var scene = Scenes.Build("pour");
        Frames(1);
        var agentAtSpawn = scene.agent.transform.position;
        Frames(1);
        // The pile's centroid, taken one frame after the spawn, sits 0.1 above where the agent
        // stood at that spawn.
        Near(agentAtSpawn + new Vector3(0, 0.1f, 0), ParticleCentroid());

        // Ten frames of J or K reach the pour scene's narrow vertical band, 0.95 to 1.15.
        Assert.Equal(1.15f, Hold(scene, KeyCode.J, 10).y, 4);
        Assert.Equal(0.95f, Hold(scene, KeyCode.K, 10).y, 4);
    }

    [Fact]
    public void ShapeKeepsWithinItsClamps()
    {
        var scene = Scenes.Build("shape");
        Frames(2);
        ((Shape.ShapeEnvController)scene.controller).agentRunSpeed = 10f;
        // The shape limits are y from 0 to 1, and x and z at ±0.75 × 1.2 = ±0.9. A lowers x and W
        // raises z.
        Assert.Equal(0f, Hold(scene, KeyCode.K, 5).y, 4);
        Assert.Equal(1f, Hold(scene, KeyCode.J, 8).y, 4);
        Assert.Equal(-0.75f * 1.2f, Hold(scene, KeyCode.A, 12).x, 4);
        Assert.Equal(0.75f * 1.2f, Hold(scene, KeyCode.W, 12).z, 4);
    }

    [Theory]
    [InlineData("dig", 0.5f)]
    [InlineData("gather", 2.2f)]
    [InlineData("pour", 0.5f)]
    [InlineData("shape", 1.2f)]
    public void TheClampBoxStaysAroundAnAreaAwayFromTheOrigin(string name, float widening)
    {
        var scene = Scenes.Build(name);
        // With the area at (5, 0, -3) the limits move with it. For gather, x stops at 5 + 1.65 =
        // 6.65 and z at -3 - 1.65 = -4.65.
        scene.area.transform.position = new Vector3(5f, 0f, -3f);
        Frames(2);
        ((dynamic)scene.controller).agentRunSpeed = 10f;
        Assert.Equal(5f + 0.75f * widening, Hold(scene, KeyCode.D, 12).x, 4);
        Assert.Equal(-3f - 0.75f * widening, Hold(scene, KeyCode.S, 12).z, 4);
    }

    [Theory]
    [InlineData("dig")]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void ActionsWaitForThePileAndOnlyTheFirstKeyOfTheChainActs(string name)
    {
        var scene = Scenes.Build(name);
        var body = scene.agent.GetComponent<Rigidbody>();
        // For the first two frames J moves nothing, and the agent's velocity stays zero.
        Frames(2, KeyCode.J);
        Near(Vector3.zero, body.velocity);

        // D comes before W in the chain: only the sideways action is set.
        Frames(1, KeyCode.W, KeyCode.D);
        // The sideways action alone gives a velocity of 2 along x, with no turn.
        Near(new Vector3(2f, 0, 0), body.velocity);
        Assert.Equal(Quaternion.identity, scene.agent.transform.rotation);
    }

    [Theory]
    [InlineData("dig")]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void InitPileKeepsTheEpisodeFromSpawningAPile(string name)
    {
        var scene = Scenes.Build(name);
        // With init set on the area's initPile before the first frame, five frames with J held
        // leave no particles and the agent unmoved.
        scene.area.GetComponent<initPile>().init = true;
        Frames(5, KeyCode.J);
        Assert.Empty(Particles());
        Near(Vector3.zero, scene.agent.GetComponent<Rigidbody>().velocity);
    }

    [Theory]
    [InlineData("dig")]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void ObservesPositionRotationVelocityAndAngularVelocity(string name)
    {
        var scene = Scenes.Build(name);
        var body = scene.agent.GetComponent<Rigidbody>();
        Frames(2);
        // The state is set after the second frame and read after one more. The observation is
        // position, rotation as x, y, z, w, velocity and angular velocity, 13 floats in all, with
        // the quaternion reported just as set.
        scene.agent.transform.position = new Vector3(0.1f, 1f, 0.2f);
        scene.agent.transform.rotation = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
        body.velocity = new Vector3(1, 2, 3);
        body.angularVelocity = new Vector3(4, 5, 6);
        Frames(1);
        Assert.Equal(new[] { 0.1f, 1f, 0.2f, 0.1f, 0.2f, 0.3f, 0.9f, 1, 2, 3, 4, 5, 6 },
            scene.agent.GetComponent<Agent>().GetObservations());
    }

    [Theory]
    [InlineData("dig")]
    [InlineData("gather")]
    [InlineData("pour")]
    [InlineData("shape")]
    public void AfterMaxStepANewPileReplacesTheOld(string name)
    {
        Scenes.Build(name);
        // Two frames after the 100th the pile again holds 16 particles. Intersect compares
        // GameObject references, so an empty result means none of the old particles remain.
        Frames(100);
        var old = Particles();
        Assert.Equal(16, old.Length);
        Frames(2);
        Assert.Equal(16, Particles().Length);
        Assert.Empty(Particles().Intersect(old));
    }
}
