/*
 * Collects per-frame intensities from chromatic aberration, camera shake and motion blur sources
 * and turns them into one screen state in LateUpdate. Sources report through the Register methods:
 * a positive value stores or replaces that source's entry, and zero or less removes it. Each
 * effect sums its entries and clamps the result to 0 to 1, so two sources at 0.7 give 1, not 1.4.
 * Because LateUpdate runs after every Update, the totals use what the sources reported this frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ScreenEffectManager : MonoBehaviour
{
    public static ScreenEffectManager Singleton { get; private set; } // Singleton instance

    private Dictionary<ChromaticAberrationSource, float> chromaSources = new Dictionary<ChromaticAberrationSource, float>(); // chromatic aberration sources and their intensities
    private Dictionary<CameraShakeSource, float> shakeSources = new Dictionary<CameraShakeSource, float>(); // camera shake sources and their intensities
    private Dictionary<MotionBlurSource, float> blurSources = new Dictionary<MotionBlurSource, float>(); // motion blur sources and their intensities

    public GameObject playerCam;

    private Volume volume;
    private ChromaticAberration chromaticAberration; // chromatic aberration effect
    private MotionBlur motionBlur; // motion blur effect

    /// <summary>
    /// The camera's local resting point. Shake offsets are added to it and the camera returns to it
    /// when shake ends, so playerCam's local position is overwritten every frame.
    /// </summary>
    private Vector3 originalCamPos = new Vector3(0, 0.75f, 0); // original camera position

    /// <summary>
    /// Drops every registered intensity; sources still running re-register on their next Update.
    /// </summary>
    public void ResetManager()
    {
        chromaSources.Clear();
        shakeSources.Clear();
        blurSources.Clear();
    }

    private void Awake()
    {
        // singleton
        if (Singleton != null && Singleton != this)
        {
            // A duplicate destroys its whole GameObject and returns before touching the volume.
            Destroy(this.gameObject);
            return;
        }
        else
        {
            Singleton = this;
        }

        // find the global volume
        volume = FindFirstObjectByType<Volume>();

        // chromatic aberration
        if (volume.profile.TryGet(out ChromaticAberration aberration))
        {
            chromaticAberration = aberration;
        }
        else
        {
            // Logging only: the field stays null and ApplyChromaticAberration returns early each
            // frame.
            Debug.LogError("ChromaticAberration not found in Volume Profile.");
        }

        // motion blur
        if (volume.profile.TryGet(out MotionBlur blur))
        {
            motionBlur = blur;
        }
        else
        {
            Debug.LogError("MotionBlur not found in Volume Profile.");
        }
    }

    private void LateUpdate()
    {
        ApplyChromaticAberration();
        ApplyCameraShake();
        ApplyMotionBlur();
    }

    public void RegisterChromaticAberrationSource(ChromaticAberrationSource source, float intensity)
    {
        if (intensity > 0f)
        {
            // Indexing assigns rather than adds, so repeat reports from one source replace its
            // value instead of stacking.
            chromaSources[source] = intensity;
        }
        else
        {
            chromaSources.Remove(source);
        }
    }

    public void RegisterCameraShakeSource(CameraShakeSource source, float intensity)
    {
        if (intensity > 0f)
        {
            shakeSources[source] = intensity;
        }
        else
        {
            shakeSources.Remove(source);
        }
    }

    public void RegisterMotionBlurSource(MotionBlurSource source, float intensity)
    {
        if (intensity > 0f)
        {
            blurSources[source] = intensity;
        }
        else
        {
            blurSources.Remove(source);
        }
    }

    private void ApplyChromaticAberration()
    {
        // Skipped when the profile had no chromatic aberration override at Awake.
        if (chromaticAberration == null) return;

        float totalIntensity = 0f;
        foreach (var kvp in chromaSources)
        {
            totalIntensity += kvp.Value;
        }

        chromaticAberration.intensity.value = Mathf.Clamp01(totalIntensity);
    }

    private void ApplyCameraShake()
    {
        float totalMagnitude = 0f;
        foreach (var kvp in shakeSources)
        {
            totalMagnitude += kvp.Value;
        }

        // With the total at 0.4, each axis offset below falls between -0.2 and 0.2.
        totalMagnitude = Mathf.Clamp01(totalMagnitude);

        if (totalMagnitude > 0f)
        {
            float shakeX = Random.Range(-0.5f, 0.5f) * totalMagnitude;
            float shakeY = Random.Range(-0.5f, 0.5f) * totalMagnitude;
            float shakeZ = Random.Range(-0.5f, 0.5f) * totalMagnitude;

            playerCam.transform.localPosition = originalCamPos + new Vector3(shakeX, shakeY, shakeZ);
        }
        else
        {
            playerCam.transform.localPosition = originalCamPos;
        }
    }

    private void ApplyMotionBlur()
    {
        if (motionBlur == null) return;

        float totalIntensity = 0f;
        foreach (var kvp in blurSources)
        {
            totalIntensity += kvp.Value;
        }

        motionBlur.intensity.value = Mathf.Clamp01(totalIntensity);
    }
}
