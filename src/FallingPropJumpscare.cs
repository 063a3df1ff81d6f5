/*
 * On the player's first entry into the trigger, plays the scare and object sounds. It lets propRB
 * fall by turning off isKinematic and starts whichever screen effect sources are assigned.
 */
using UnityEngine;
using System.Collections;

public class FallingPropJumpscare : MonoBehaviour
{
    public Rigidbody propRB;

    [Header("CameraFX Sources")]
    public ScreenEffectSource impactShakeSource;
    public ScreenEffectSource loopShakeSource;
    public ScreenEffectSource loopBlurSource;

    [Header("Audio Sources")]
    public AudioSource objectAudioSource;
    public AudioSource scareAudioSource;

    private bool hasPlayed = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !hasPlayed)
        {
            StartCoroutine(PlaySequence());
        }
    }

    private IEnumerator PlaySequence()
    {
        hasPlayed = true;

        yield return new WaitForSeconds(0.1f);

        scareAudioSource.Play();
        objectAudioSource.Play();

        propRB.isKinematic = false;

        if (impactShakeSource != null)
            impactShakeSource.Play();

        if (loopShakeSource != null)
            loopShakeSource.Play();

        if (loopBlurSource != null)
            loopBlurSource.Play();

        // Waiting one frame gives the impact shake one Update while active. After Stop it drops to
        // zero, or ramps down if its rampDown is set.
        yield return null;

        if (impactShakeSource != null)
            impactShakeSource.Stop();
    }
}
