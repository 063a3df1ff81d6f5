/*
 * Checks how often a neon light flickers against the distance of its assigned monster and the
 * scene monster's chase state, and that its buzz stops while the light is dim. Each flicker is
 * found by searching the command runner's text output for the light's sound line.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules under the neon flicker: the interval by the monster's distance and chase mode, and the buzz.</summary>
public class NeonTests : SceneTest
{
    /// <summary>Game time until the light's next flicker sound, its interval drawn afresh as 4 s.</summary>
    float NextFlicker(NeonLightFlicker neon)
    {
        // Waits out any flicker already under way, so the timer reset below starts a clean
        // interval.
        Until(() => !Field<bool>(neon, "flickering"), 1f);
        SetField(neon, "flickerInterval", 4f);
        SetField(neon, "timer", 0f);
        neon.minFlickerInterval = neon.maxFlickerInterval = 4f;
        // Searching from the current length skips flicker lines logged earlier.
        int start = output.GetStringBuilder().Length;
        return Until(() => output.ToString().IndexOf("sound Neon 1: neon_flicker", start) >= 0, 10f);
    }

    [Fact]
    public void FlickersComeSoonerNearTheMonsterAndEveryTenthOfASecondInAChase()
    {
        var neon = Get<NeonLightFlicker>("Neon 1");
        // The Radio's transform becomes the tracked monster, so the test can move it freely.
        neon.monster = Find("Radio").transform;
        Assert.Equal(4f, NextFlicker(neon), 1);

        Find("Radio").transform.position = neon.transform.position + new Vector3(2.5f, 0, 0);
        // At 2.5 units the speed-up is Lerp(1, 10, 0.75) = 7.75, so the interval becomes 4 / 7.75,
        // about 0.52 s.
        Assert.Equal(4f / Mathf.Lerp(1f, 10f, 0.75f), NextFlicker(neon), 1);

        Get<ShadowMonsterAI>("ShadowMonster").currentState = ShadowMonsterAI.State.Chase;
        Run("wait 0.5");
        // In a chase the divisor is 10 whatever the distance, so the interval is 0.4 s.
        Assert.Equal(4f / 10f, NextFlicker(neon), 1);
    }

    [Fact]
    public void TheBuzzPausesWhileTheLightIsDim()
    {
        var light = Get<Light>("Neon 1");
        var buzz = Get<NeonLightFlicker>("Neon 1").buzzSource;
        Get<ShadowMonsterAI>("ShadowMonster").currentState = ShadowMonsterAI.State.Chase;
        int dim = 0, bright = 0;
        for (int frame = 0; frame < 300; frame++)
        {
            Engine.Frame(CommandRunner.FrameTime);
            // Below 0.4 (20% of 2) a frame counts as dim and must be silent; between 0.4 and 2 it
            // must buzz; 2 or more is not checked.
            if (light.intensity < 2f * 0.2f) { dim++; Assert.False(buzz.isPlaying); }
            else if (light.intensity < 2f) { bright++; Assert.True(buzz.isPlaying); }
        }
        Assert.True(dim > 0 && bright > 0);
    }
}
