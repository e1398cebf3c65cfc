using System.Linq;
using UnityEngine;
using Xunit;

// The stand-ins keep the scene, time, keyboard and academy in static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs frames of a scene built by the example, with keys held as the example does.</summary>
static class Play
{
    public static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++)
        {
            Input.SetHeldKeys(keys);
            Engine.Frame();
        }
    }

    /// <summary>Holds the key for that many frames, then releases it for one: the agent's position then.</summary>
    public static Vector3 Hold(Scenes.Scene scene, KeyCode key, int frames)
    {
        Frames(frames, key);
        Frames(1);
        return scene.agent.transform.position;
    }

    public static GameObject[] Particles() => GameObject.FindGameObjectsWithTag("particle");

    public static Vector3 ParticleCentroid()
    {
        var particles = Particles();
        return particles.Aggregate(Vector3.zero, (sum, p) => sum + p.transform.position) / particles.Length;
    }

    /// <summary>What the trainer should answer for the scene's particles.</summary>
    public static float MeanDistanceFromCentroid()
    {
        var centroid = ParticleCentroid();
        return Particles().Average(p => (p.transform.position - centroid).magnitude);
    }

    public static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
        Assert.Equal(expected.z, actual.z, 4);
    }
}
