using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CollisionSound : MonoBehaviour
{
    public AudioClip[] collisionSounds; // Array of sounds to play randomly
    public float minVelocity = 0.5f; // Minimum impact force to trigger sound
    public float volume = 1f; // Sound volume (0 to 1)

    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Strictly faster than minVelocity; an empty clip array plays nothing.
        if (collision.relativeVelocity.magnitude > minVelocity && collisionSounds.Length > 0)
        {
            // Select a random sound from the array
            AudioClip clip = collisionSounds[Random.Range(0, collisionSounds.Length)];

            // Play the selected sound at the given volume
            audioSource.PlayOneShot(clip, volume);
        }
    }
}
