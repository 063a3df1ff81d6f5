/*
 * Plays a one-shot sequence when an object tagged Player enters the trigger. It plays the voice
 * clips in order, then starts the elevator sound while the elevator slides to targetPosition over
 * moveDuration seconds. hasPlayed is set at the coroutine's start, so later entries do nothing.
 */
using UnityEngine;
using System.Collections;

public class AutoDoorCinematic : MonoBehaviour
{
    [Header("Voice Clips")]
    public AudioClip[] voiceClips;

    [Header("Elevator Settings")]
    public GameObject elevator;
    public Vector3 targetPosition;
    public float moveDuration = 3f;

    [Header("Audio Sources")]
    public AudioSource voiceSource;
    public AudioSource elevatorSource;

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

        yield return new WaitForSeconds(1f);

        foreach (AudioClip clip in voiceClips)
        {
            voiceSource.clip = clip;
            voiceSource.Play();
            yield return new WaitForSeconds(clip.length);
            yield return new WaitForSeconds(1);
        }

        elevatorSource.Play();
        yield return new WaitForSeconds(1.75f);

        Vector3 startPos = elevator.transform.position;
        float elapsed = 0f;
        while (elapsed < moveDuration)
        {
            elevator.transform.position = Vector3.Lerp(startPos, targetPosition, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The loop ends with elapsed / moveDuration just below 1, so this snaps the elevator
        // exactly onto the target.
        elevator.transform.position = targetPosition;

        elevatorSource.Stop();
    }
}
