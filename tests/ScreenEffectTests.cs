/*
 * Checks how screen effect sources drive the Global Volume's chromatic aberration intensity. The
 * tests cover ramping down and up along curves, falling off with distance from the camera, and
 * adding sources of one kind up to a cap of one. The manager's private source dictionaries are
 * read to see which sources it still tracks.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>The rules under the screen effect sources and their manager.</summary>
public class ScreenEffectTests : SceneTest
{
    static ClampedFloatParameter Chroma => Intensity<ChromaticAberration>();
    static Vector3 Eye => Find("Main Camera").transform.position;

    [Fact]
    public void RampDownFollowsItsCurve()
    {
        var impact = Get<CameraShakeSource>("LampImpactShake");
        // The shake is within range of the camera, so an empty dictionary afterwards can only mean
        // it was never started.
        Assert.True(Vector3.Distance(impact.transform.position, Eye) < impact.maxDistance);
        Run("wait 0.2");
        Assert.Empty(Field<System.Collections.IDictionary>(Get<ScreenEffectManager>("ScreenEffects"), "shakeSources")); // never played, so nothing to ramp down

        var glitch = Get<ChromaticAberrationSource>("Glitch");
        float target = Chroma.value;
        Assert.True(target > 0.4f);
        glitch.rampDown = true;
        glitch.Stop();
        Run("wait 0.5");
        // Half a second into the ramp, the value should be the down curve at 0.5 times the value
        // before stopping.
        Assert.Equal(glitch.rampDownCurve.Evaluate(0.5f) * target, Chroma.value, 3);
    }

    [Fact]
    public void RampUpFollowsItsCurve()
    {
        var glitch = Get<ChromaticAberrationSource>("Glitch");
        float target = Chroma.value;
        glitch.rampUp = true;
        glitch.rampUpTime = 2f;
        glitch.Play();
        Run("wait 0.5");
        // With rampUpTime 2, 0.5 s is a quarter of the ramp, so the curve is read at 0.25.
        Assert.Equal(glitch.rampUpCurve.Evaluate(0.25f) * target, Chroma.value, 3);
    }

    [Fact]
    public void IntensityFallsWithDistanceAndSourcesOfAKindAddUpToOne()
    {
        Transform glitch = Find("Glitch").transform;
        // Full at 0.5, half at 5.5 and nothing at 10 or beyond, which fits a straight fall from 1
        // at distance 1 to 0 at distance 10.
        var expected = new[] { (0.5f, 1f), (5.5f, 0.5f), (10f, 0f), (12f, 0f) };
        foreach (var (distance, intensity) in expected)
        {
            glitch.position = Eye + new Vector3(distance, 0, 0);
            Run("wait 0.05");
            Assert.Equal(intensity, Chroma.value, 3);
        }
        // At zero intensity the manager tracks no source.
        Assert.Empty(Field<System.Collections.IDictionary>(Get<ScreenEffectManager>("ScreenEffects"), "chromaSources"));

        glitch.position = Eye + new Vector3(4.15f, 0, 0); // 0.65 each
        var second = new GameObject("Glitch 2").AddComponent<ChromaticAberrationSource>();
        second.transform.position = Eye - new Vector3(4.15f, 0, 0);
        second.playOnAwake = true;
        Run("wait 0.05");
        // Two sources at 0.65 add up to 1.3, which is capped at 1.
        Assert.Equal(1f, Chroma.value);
        second.Stop();
        Run("wait 0.05");
        // Once the second stops, only the first source's 0.65 remains.
        Assert.Equal(0.65f, Chroma.value, 2);
    }
}
