using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents;
using MLAgentsExamples;
using Valrotec.Tork.Demo;

/// <summary>
/// Does the host's part for a scene: lays out its objects from the real classes, as the scene in
/// Unity would hold them, with the fields set as the inspector would.
/// </summary>
public static class Scenes
{
    public class Scene
    {
        public GameObject area, agent, camera;
        public MonoBehaviour controller;
    }

    /// <summary>
    /// Has and Build both key on these names. Build with any other name throws
    /// KeyNotFoundException.
    /// </summary>
    static readonly Dictionary<string, (Type controller, Type agent)> kinds = new Dictionary<string, (Type, Type)>
    {
        ["dig"] = (typeof(Dig.DigEnvController), typeof(Dig.digAgent)),
        ["gather"] = (typeof(Gather.GatherEnvController), typeof(Gather.gatherAgent)),
        ["pour"] = (typeof(Pour.PourEnvController), typeof(Pour.pourAgent)),
        ["shape"] = (typeof(Shape.ShapeEnvController), typeof(Shape.shapeAgent)),
    };

    public static bool Has(string name) => kinds.ContainsKey(name);

    /// <summary>A fresh scene of that name; map, "local" or "global", turns on Gather's and Shape's grid map.</summary>
    public static Scene Build(string name, string map = null)
    {
        Engine.NewScene();
        var pile = new GameObject("Pile");
        // This is a 4 × 4 grid 0.1 apart, from -0.15 to 0.15 in x and z at y 0.1, so it is centred
        // over the origin. The 16 particles are what the tests count.
        for (int x = 0; x < 4; x++)
            for (int z = 0; z < 4; z++)
                Box("Particle", "particle", new Vector3(-0.15f + 0.1f * x, 0.1f, -0.15f + 0.1f * z), new Vector3(0.05f, 0.05f, 0.05f), pile);
        Engine.MakePrefab(pile);

        var area = new GameObject("Area");
        area.AddComponent<initPile>();
        // These fields are set by name through dynamic. Each one must exist on that scene's
        // controller type, or the assignment throws at run time.
        dynamic controller = area.AddComponent(kinds[name].controller);
        // The ground is 1.5 wide, so its half-width is 0.75. With the margin of 0.5 below, the
        // agent spawns within ±0.375 in x and z.
        var ground = Box("Ground", "ground", Vector3.zero, new Vector3(1.5f, 0.2f, 1.5f), area);
        Box("Mold", "mold", new Vector3(0.9f, 0f, 0f), new Vector3(0.4f, 0.1f, 0.5f), area);
        var agent = Box("Agent", "Untagged", new Vector3(0f, 0.7f, 0f), new Vector3(0.2f, 0.1f, 0.2f), area);
        agent.AddComponent<Rigidbody>();
        var agentScript = (Agent)agent.AddComponent(kinds[name].agent);
        // The tests expect a fresh pile after 100 frames.
        agentScript.MaxStep = 100;
        agentScript.NumContinuousActions = 6;

        controller.ground = ground;
        controller.pilePrefabs = pile;
        controller.agentRunSpeed = 2f;
        controller.spawnAreaMarginMultiplier = 0.5f;
        if (name == "pour")
            controller.agent = agent;
        if (name == "gather" || name == "shape")
        {
            // A grid of 12 × 9 cells of 0.2 covers 2.4 × 1.8. The texture has one pixel per cell,
            // which is why the map print uses grid_x as its width.
            controller.grid_x = 12;
            controller.grid_z = 9;
            controller.cell_size = 0.2f;
            controller.vectorTexture = new RenderTexture(controller.grid_x, controller.grid_z, 0);
            // Any other map value, or none, leaves both off, and then no map is printed.
            controller.isLocalDM = map == "local";
            controller.isGlobalDM = map == "global";
        }

        var camera = new GameObject("Camera");
        // The camera starts 5 up and 10 behind. The host test expects it to keep that -10 in z.
        camera.transform.position = new Vector3(0f, 5f, -10f);
        camera.AddComponent<SmoothFollow>().target = agent.transform;
        new GameObject("Timescale").AddComponent<AdjustTrainingTimescale>();
        return new Scene { area = area, agent = agent, camera = camera, controller = controller };
    }

    static GameObject Box(string name, string tag, Vector3 position, Vector3 size, GameObject parent)
    {
        var box = new GameObject(name) { tag = tag };
        box.transform.parent = parent.transform;
        box.transform.position = position;
        box.AddComponent<Collider>().size = size;
        return box;
    }
}
