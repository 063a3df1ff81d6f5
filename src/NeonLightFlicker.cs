/*
 * Makes a Light flicker at random intervals, with a looping buzz and one-shot flicker sounds. The
 * gap between flickers shrinks as the monster transform gets closer, and chase mode forces the
 * shortest gap. Update counts time since the last flicker ended. Once that passes the current gap,
 * it starts a flicker of random length. During a flicker each frame sets a new random intensity,
 * and the buzz pauses on the darkest frames. When the flicker ends, full intensity comes back and
 * a new base interval is drawn.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class NeonLightFlicker : MonoBehaviour
{
    [Header("Flicker Settings")]
    [Range(0f, 1f)] public float minIntensityPercent = 0.1f;
    public float minFlickerDuration = 0.05f;
    public float maxFlickerDuration = 0.3f;
    public float minFlickerInterval = 1f;
    public float maxFlickerInterval = 30f;
    public float proximityMultiplier = 10f;
    public float influenceDistance = 10f;

    [Header("Audio")]
    public AudioSource buzzSource;
    public AudioSource flickerSource;
    public AudioClip[] flickerClips;

    [Header("Monster Influence")]
    public Transform monster;
    public bool isChasing = false;

    private Light neonLight;
    /// <summary>
    /// Read once in Start, and each flicker ends by restoring exactly this value.
    /// </summary>
    private float normalIntensity;
    private float timer;
    private float flickerInterval;
    private float flickerDuration;
    private bool flickering;

    void Start()
    {
        neonLight = GetComponent<Light>();
        normalIntensity = neonLight.intensity;
        timer = 0;
        flickerInterval = Random.Range(minFlickerInterval, maxFlickerInterval);

        if (buzzSource != null)
        {
            buzzSource.loop = true;
            buzzSource.Play();
        }
    }

    void Update()
    {
        // A disabled light freezes the timer, so no flicker starts while it is off.
        if (!neonLight.enabled)
            return;

        float deltaTime = Time.deltaTime;
        timer += deltaTime;

        // A working copy, so proximity and chase mode never change the stored base interval.
        float currentInterval = flickerInterval;

        if (monster != null)
        {
            float dist = Vector3.Distance(monster.position, neonLight.transform.position);
            if (dist < influenceDistance)
            {
                // Example: with influenceDistance 10 and the monster 2.5 away, influence is 0.75.
                // Lerp(1, 10, 0.75) gives 7.75, so a 20 s interval becomes about 2.6 s.
                float influence = 1f - (dist / influenceDistance);
                currentInterval /= Mathf.Lerp(1f, proximityMultiplier, influence);
            }
        }

        if (isChasing)
        {
            // Chase mode replaces any proximity result. With the defaults, the gap becomes 1 / 10
            // = 0.1 s.
            currentInterval = minFlickerInterval / proximityMultiplier;
        }

        if (!flickering && timer >= currentInterval)
        {
            flickering = true;
            timer = 0;
            flickerDuration = Random.Range(minFlickerDuration, maxFlickerDuration);

            if (flickerClips.Length > 0 && flickerSource != null)
            {
                AudioClip clip = flickerClips[Random.Range(0, flickerClips.Length)];
                flickerSource.PlayOneShot(clip);
            }
        }

        if (flickering)
        {
            flickerDuration -= deltaTime;

            float minIntensity = normalIntensity * minIntensityPercent;
            // A new value is drawn every frame of the flicker, anywhere between
            // minIntensityPercent of full and full.
            neonLight.intensity = Random.Range(minIntensity, normalIntensity);

            if (buzzSource != null)
            {
                // With minIntensityPercent 0.1, about (0.2 - 0.1) / (1 - 0.1), or 11%, of flicker
                // frames fall below the 20% threshold and pause the buzz.
                if (neonLight.intensity < normalIntensity * 0.2f)
                    buzzSource.Pause();
                else if (!buzzSource.isPlaying)
                    buzzSource.UnPause();
            }

            if (flickerDuration <= 0)
            {
                neonLight.intensity = normalIntensity;
                flickering = false;
                // Back at full brightness, so a buzz paused on the last frame plays again.
                if (buzzSource != null) buzzSource.UnPause();

                flickerInterval = Random.Range(minFlickerInterval, maxFlickerInterval);
                timer = 0f;
            }
        }
    }

    /// <summary>
    /// Lets other scripts switch chase mode, which Update checks every frame.
    /// </summary>
    public void SetChaseMode(bool chase)
    {
        isChasing = chase;
    }
}
