/// <summary>
/// Hands each frame's intensity from ScreenEffectSource to the manager's motion blur total.
/// </summary>
public class MotionBlurSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterMotionBlurSource(this, currentIntensity);
    }
}
