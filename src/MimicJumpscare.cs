/*
 * On the player's first entry into the trigger, plays a scream and, a tenth of a second later, the
 * object sound. It then shows mimicModel while movingGO slides to targetPosition over moveDuration
 * seconds, and hides it on arrival.
 */
using System.Collections;
using UnityEngine;

public class MimicJumpscare : MonoBehaviour
{
    [Header("Mimic Settings")]
    public GameObject movingGO;
    public GameObject mimicModel;
    public GameObject targetPosition;
    public float moveDuration = 3f;

    [Header("Audio Sources")]
    public AudioSource objectAudioSource;
    public AudioSource screamAudioSource;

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

        screamAudioSource.Play();

        yield return new WaitForSeconds(0.1f);

        objectAudioSource.Play();

        // Save starting position
        Vector3 startPos = movingGO.transform.position;
        mimicModel.SetActive(true);
        float elapsed = 0f;
        while (elapsed < moveDuration)
        {
            // Reads the target's position every frame, so a moving target is followed; with
            // moveDuration 3, at 1.5 s movingGO is halfway there.
            movingGO.transform.position = Vector3.Lerp(startPos, targetPosition.transform.position, elapsed / moveDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        movingGO.transform.position = targetPosition.transform.position;

        mimicModel.SetActive(false);
    }
}
