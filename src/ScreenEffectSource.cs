using UnityEngine;

/// <summary>
/// Base for effects whose strength falls off with distance from the player camera and can ramp in
/// and out.
/// </summary>
public abstract class ScreenEffectSource : MonoBehaviour
{
    [Header("Effect Parameters")]
    public float minDistance = 1.0f; // distance at which effect is at max intensity
    public float maxDistance = 10.0f; // distance at which effect is at 0 intensity
    public float magnitude = 1.0f; // effect magnitude multiplier

    [Header("Ramp Up")]
    public bool rampUp = false; // if the effect should ramp up over time
    public float rampUpTime = 1.0f; // time to reach peak intensity
    public AnimationCurve rampUpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Ramp Down")]
    public bool rampDown = false; // if the effect should ramp down over time
    public float rampDownTime = 1.0f; // time to reach zero intensity
    public AnimationCurve rampDownCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

    [Header("Start")]
    public bool playOnAwake = false; // if the effect should play on awake

    private float currentIntensity; // current effect intensity
    private float targetIntensity; // target intensity based on distance and magnitude

    private bool isActive = false; // play / stop
    private float rampTimer = 0f; // timer for ramping

    abstract protected void ApplyEffect(float currentIntensity);

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, maxDistance);
        Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, minDistance);
    }

    protected virtual void Start()
    {
        if (playOnAwake)
        {
            Play();
        }
    }

    // updates the effect intensity and applies it
    protected virtual void Update()
    {
        // Without ramp down, a stopped source reports zero at once, which removes it from the
        // manager.
        if (!isActive && !rampDown)
        {
            currentIntensity = 0f;
            ApplyEffect(currentIntensity);
            return;
        }

        // calculate distance-based target intensity
        float distance = Vector3.Distance(transform.position, ScreenEffectManager.Singleton.playerCam.transform.position);
        // Arguments are reversed so t is 1 at minDistance and 0 at maxDistance; with the defaults,
        // 5.5 units gives 0.5.
        float t = Mathf.InverseLerp(maxDistance, minDistance, distance);
        targetIntensity = magnitude * Mathf.Clamp01(t);

        // update intensity
        if (isActive)
        {
            if (rampUp)
            {
                rampTimer += Time.deltaTime;
                // The 0.01 floor avoids dividing by zero when the ramp time is set to 0.
                float ratio = Mathf.Clamp01(rampTimer / Mathf.Max(rampUpTime, 0.01f));
                float curveValue = rampUpCurve.Evaluate(ratio);
                currentIntensity = curveValue * targetIntensity;
            }
            else
            {
                currentIntensity = targetIntensity;
            }
        }
        else if (rampDown)
        {
            rampTimer += Time.deltaTime;
            float ratio = Mathf.Clamp01(rampTimer / Mathf.Max(rampDownTime, 0.01f));
            float curveValue = rampDownCurve.Evaluate(ratio);
            // Never above where it stood, so a source that was never played stays at zero.
            currentIntensity = Mathf.Min(currentIntensity, curveValue * targetIntensity);
        }
        else
        {
            // Not reached, because inactive sources without ramp down return earlier.
            currentIntensity = 0f;
        }

        // apply effect
        ApplyEffect(currentIntensity);
    }

    // public functions

    public void Play()
    {
        isActive = true;
        // Restarting the timer makes a repeated Play start the ramp up over from zero.
        rampTimer = 0f;
    }

    public void Stop()
    {
        isActive = false;
        // Resets the timer so the ramp down curve starts from its beginning.
        rampTimer = 0f;
    }
}
