/*
 * Starts the opening sequence when the scene starts. After five seconds it switches on the light
 * with its sound and plays the voice clips in order, with a one-second gap after each. It then
 * starts the elevator sound and the good-luck line, starts the camera shake and motion blur, and
 * slides the elevator to targetPosition over moveDuration seconds. It has no hasPlayed flag and
 * does not stop the shake, blur or elevator sound when the move ends.
 */
using System.Collections;
using UnityEngine;

public class IntroCinematic : MonoBehaviour
{
    public GameObject lightSource;
    public AudioSource lightAudioSource;
    public ScreenEffectSource cameraShakeSource;
    public ScreenEffectSource motionBlurSource;

    [Header("Voice Clips")]
    public AudioClip[] voiceClips;

    [Header("Elevator Settings")]
    public GameObject elevator;
    public Vector3 targetPosition;
    public float moveDuration = 3f;

    [Header("Audio Sources")]
    public AudioSource voiceSource;
    public AudioSource goodLuckSource;
    public AudioSource elevatorSource;

    private void Start()
    {
        StartCoroutine(PlaySequence());
    }

    private IEnumerator PlaySequence()
    {
        yield return new WaitForSeconds(5f);

        lightAudioSource.Play();

        lightSource.SetActive(true);

        yield return new WaitForSeconds(3f);

        foreach (AudioClip clip in voiceClips)
        {
            voiceSource.clip = clip;
            voiceSource.Play();
            yield return new WaitForSeconds(clip.length);
            yield return new WaitForSeconds(1);
        }

        elevatorSource.Play();
        yield return new WaitForSeconds(1.75f);

        goodLuckSource.Play();
        yield return new WaitForSeconds(2f);

        cameraShakeSource.Play();
        motionBlurSource.Play();

        yield return new WaitForSeconds(1f);

        // === Elevator Movement ===
        Vector3 startPos = elevator.transform.position;
        float elapsed = 0f;
        while (elapsed < moveDuration)
        {
            elevator.transform.position = Vector3.Lerp(startPos, targetPosition, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // Snaps onto the target, since the loop exits before the lerp factor reaches 1.
        elevator.transform.position = targetPosition;
    }
}
