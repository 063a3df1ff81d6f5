/*
 * Plays the break sound once at a random pitch between minPitch and maxPitch, then removes this
 * object after timeToDestroy seconds.
 */
using UnityEngine;

public class BrokenProp : MonoBehaviour
{
    [Header("Prop Settings")]
    public AudioSource breakSound;
    public float minPitch = 0.8f;
    public float maxPitch = 1.2f;

    public float timeToDestroy = 5f;

    private void Start()
    {
        if (breakSound != null)
        {
            breakSound.pitch = Random.Range(minPitch, maxPitch);
            breakSound.Play();
        }

        Destroy(gameObject, timeToDestroy);
    }
}
