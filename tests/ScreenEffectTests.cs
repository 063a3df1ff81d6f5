using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class ScreenEffectTests : SceneTest
{
    static ClampedFloatParameter Chroma => Intensity<ChromaticAberration>();

    [Fact]
    public void RampDownFollowsItsCurve()
    {
        Run("wait 1"); // until the camera stops shaking from the ramp-down sources at the start
        var glitch = Get<ChromaticAberrationSource>("Glitch");
        float target = Chroma.value;
        Assert.True(target > 0.4f);
        glitch.rampDown = true;
        glitch.Stop();
        Run("wait 0.5");
        Assert.Equal(glitch.rampDownCurve.Evaluate(0.5f) * target, Chroma.value, 3);
    }
}
