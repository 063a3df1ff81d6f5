/// <summary>
/// Hands each frame's intensity from ScreenEffectSource to the manager's camera shake total.
/// </summary>
public class CameraShakeSource : ScreenEffectSource
{
    protected override void ApplyEffect(float currentIntensity)
    {
        ScreenEffectManager.Singleton.RegisterCameraShakeSource(this, currentIntensity);
    }
}
