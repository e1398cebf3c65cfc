/*
 * Presses digit keys and checks Time.timeScale. It then moves the shape agent with D and checks
 * that the SmoothFollow camera matches its x, sits 10 behind it in z and faces it, and that a null
 * target leaves the camera still.
 */
using UnityEngine;
using Valrotec.Tork.Demo;
using Xunit;
using static Play;

/// <summary>The time-scale keys and the follow camera.</summary>
public class HostTests
{
    [Fact]
    public void DigitKeysSetTheTimeScaleAndZeroDoublesItOncePerPress()
    {
        Scenes.Build("dig");
        for (int digit = 1; digit <= 9; digit++)
        {
            Frames(1, KeyCode.Alpha0 + digit);
            Assert.Equal(digit, Time.timeScale);
        }
        // Held over two frames, Alpha0 doubles 9 only once, to 18. After a frame with no key, a
        // new press doubles it to 36.
        Frames(2, KeyCode.Alpha0);
        Assert.Equal(18f, Time.timeScale);
        Frames(1);
        Frames(1, KeyCode.Alpha0);
        Assert.Equal(36f, Time.timeScale);
    }

    [Fact]
    public void TheCameraFollowsBehindTheTargetFacingItAndStaysWithoutOne()
    {
        var scene = Scenes.Build("shape");
        var camera = scene.camera.transform;
        var target = scene.agent.transform;
        Frames(3, KeyCode.D);
        Assert.Equal(target.position.x, camera.position.x, 4);
        Assert.Equal(target.position.z - 10f, camera.position.z, 4);
        var toTarget = target.position - camera.position;
        Near(toTarget / toTarget.magnitude, camera.rotation * Vector3.forward);

        scene.camera.GetComponent<SmoothFollow>().target = null;
        var still = camera.position;
        Frames(3, KeyCode.D);
        Near(still, camera.position);
    }
}
