/// <summary>
/// Hands each frame's intensity from ScreenEffectSource to the manager's chromatic aberration
/// total.
/// </summary>
public class ChromaticAberrationSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterChromaticAberrationSource(this, currentIntensity);
    }
}
