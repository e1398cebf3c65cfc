using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Unity.MLAgents;

/// <summary>
/// Runs one scene a frame for each line of standard input; the letters and digits on a line are the
/// keys held in that frame.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !Scenes.Has(args[0]))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- dig|gather|pour|shape [local|global]");
            return 1;
        }
        var scene = Scenes.Build(args[0], args.Length > 1 ? args[1] : null);
        var agent = scene.agent.GetComponent<Agent>();
        int frame = 0;
        // Input ends when ReadLine gives null, and only then. An empty line still runs a frame,
        // with no keys held.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // The keys are set before the frame so that scripts in this frame see them.
            Input.SetHeldKeys(Keys(line));
            Engine.Frame();
            // Invariant formatting keeps the decimal point fixed whatever the machine's culture
            // is.
            Console.WriteLine(FormattableString.Invariant(
                $"frame {++frame} agent {scene.agent.transform.position} reward {agent.GetCumulativeReward():F4} timescale {Time.timeScale} camera {scene.camera.transform.position}"));
        }
        Console.WriteLine("observations " + string.Join(" ", agent.GetObservations().Select(v => v.ToString("F2", CultureInfo.InvariantCulture))));
        if (scene.controller is Gather.GatherEnvController || scene.controller is Shape.ShapeEnvController)
        {
            // dynamic reads isLocalDM, isGlobalDM, vectorTexture and grid_x by name on either
            // controller type.
            dynamic controller = scene.controller;
            if (controller.isLocalDM || controller.isGlobalDM)
                PrintMap(controller.vectorTexture.GetPixels(), controller.grid_x);
        }
        return 0;
    }

    static KeyCode[] Keys(string line)
    {
        var keys = new List<KeyCode>();
        foreach (char c in line)
            if (char.IsLetterOrDigit(c) && Enum.TryParse(char.IsDigit(c) ? "Alpha" + c : char.ToUpperInvariant(c).ToString(), out KeyCode key))
                keys.Add(key);
        return keys.ToArray();
    }

    /// <summary>A row for each z, the highest first: a cell's particle count, '.' ground, 'm' mold, ' ' nothing.</summary>
    static void PrintMap(Color[] pixels, int width)
    {
        Console.WriteLine("map (" + width + " x " + pixels.Length / width + ")");
        // The highest z is printed first, so z grows upward on screen. A height of pixels.Length /
        // width drops any partial row.
        for (int z = pixels.Length / width - 1; z >= 0; z--)
        {
            var row = new StringBuilder("|");
            for (int x = 0; x < width; x++)
            {
                Color cell = pixels[z * width + x];
                // The green channel times 45, rounded, is the count: g 0.2 gives '9' and g 0.25
                // gives 11, shown as '+'. A count outranks ground, and ground outranks mold.
                int count = (int)Math.Round(cell.g * 45);
                row.Append(count > 9 ? '+' : count > 0 ? (char)('0' + count) : cell.r > 0 ? '.' : cell.b > 0 ? 'm' : ' ');
            }
            Console.WriteLine(row.Append('|'));
        }
    }
}
