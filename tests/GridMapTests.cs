using UnityEngine;
using Xunit;
using static Play;

/// <summary>The top-down grid map that Gather and Shape draw into vectorTexture (12 × 9 cells of 0.2).</summary>
public class GridMapTests
{
    static Color Cell(Scenes.Scene scene, int x, int z) =>
        ((dynamic)scene.controller).vectorTexture.GetPixels()[z * 12 + x];

    static void Drawn(float red, float green, float blue, Color cell)
    {
        Assert.Equal(red, cell.r, 4);
        Assert.Equal(green, cell.g, 4);
        Assert.Equal(blue, cell.b, 4);
    }

    [Theory]
    [InlineData("gather")]
    [InlineData("shape")]
    public void TheGlobalMapCountsParticlesAndFlagsGroundAndMoldAroundTheGround(string name)
    {
        // The ground spans x and z in [-0.75, 0.75]; the mold x in [0.7, 1.1]; the pile's 4 × 4
        // particles sit at ±0.05 and ±0.15 around the origin.
        var scene = Scenes.Build(name, "global");
        Frames(3);
        Drawn(1 / 3f, 4 / 45f, 0, Cell(scene, 5, 4));
        Drawn(1 / 3f, 2 / 45f, 0, Cell(scene, 6, 3));
        Drawn(1 / 3f, 0, 0, Cell(scene, 9, 4));
        Drawn(0, 0, 1 / 3f, Cell(scene, 10, 4));
        Drawn(0, 0, 0, Cell(scene, 0, 4));
    }

    [Theory]
    [InlineData("gather")]
    [InlineData("shape")]
    public void TheLocalMapPutsAParticleUnderTheAgentInTheMiddleRowOnly(string name)
    {
        var scene = Scenes.Build(name, "local");
        Frames(2);
        var particles = Particles();
        for (int i = 1; i < particles.Length; i++)
            Object.Destroy(particles[i]);
        scene.agent.transform.position = new Vector3(-0.3f, 0.7f, 0.2f);
        particles[0].transform.position = new Vector3(-0.3f, 0.1f, 0.2f);
        Frames(1);
        // grid_z is odd: row 4 is centred on the agent; grid_x is even: the particle lies on the
        // line between columns 5 and 6.
        for (int x = 0; x < 12; x++)
            for (int z = 0; z < 9; z++)
                Assert.Equal(z == 4 && (x == 5 || x == 6) ? 1 / 45f : 0f, Cell(scene, x, z).g, 4);
    }
}
