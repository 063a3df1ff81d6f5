/*
 * Works like the falling-prop scare with one more step. On the player's first entry it also spawns
 * a copy of monster at monsterSpawnPosition before dropping propRB and starting the screen
 * effects.
 */
using UnityEngine;
using System.Collections;

public class MonsterSpawnTrigger : MonoBehaviour
{
    public Rigidbody propRB;
    public GameObject monster;
    public Transform monsterSpawnPosition;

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

        Instantiate(monster, monsterSpawnPosition.position, monsterSpawnPosition.rotation);

        propRB.isKinematic = false;

        if (impactShakeSource != null)
            impactShakeSource.Play();

        if (loopShakeSource != null)
            loopShakeSource.Play();

        if (loopBlurSource != null)
            loopBlurSource.Play();

        // One frame lets the impact shake apply its intensity while active. Stop then drops it to
        // zero or ramps it down, per its rampDown setting.
        yield return null;

        if (impactShakeSource != null)
            impactShakeSource.Stop();
    }
}
