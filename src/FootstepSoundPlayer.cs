using UnityEngine;

/// <summary>
/// Plays random footsteps at a pace set by rigidbody speed while a short downward ray hits
/// something.
/// </summary>
public class FootstepSoundPlayer : MonoBehaviour
{
    public AudioClip[] footstepSounds; // Assign different footstep clips here
    public AudioSource audioSource;

    public float baseStepInterval = 0.5f; // interval between steps at base speed
    public float speedThreshold = 5f; // player's speed to reach min interval
    public float maxFootstepInterval = 0.1f; // minimum interval between steps (at max speed)
    /// <summary>
    /// Despite the names, maxFootstepInterval is the lower clamp and minFootstepInterval the upper
    /// one.
    /// </summary>
    public float minFootstepInterval = 0.5f; // maximum interval between steps (at min speed)

    public float minPitch = 0.9f;
    public float maxPitch = 1.1f;
    public float minVolume = 0.5f;
    public float maxVolume = 1f;

    private Rigidbody rb;
    private float nextStepTime = 0f; // timer for next footstep

    public float groundCheckDistance = 0.1f;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (IsGrounded()) // play only when grounded
        {
            PlayFootsteps();
        }
    }

    private void PlayFootsteps()
    {
        float speed = rb.linearVelocity.magnitude;

        // footstep interval based on player's speed
        float stepInterval = Mathf.Clamp(baseStepInterval - (speed / speedThreshold), maxFootstepInterval, minFootstepInterval);

        // Speeds of 0.1 and below count as standing still.
        if (Time.time >= nextStepTime && speed > 0.1f)
        {
            nextStepTime = Time.time + stepInterval; // schedule next footstep
            PlayRandomFootstep();
        }
    }

    private void PlayRandomFootstep()
    {
        // Throws if no clips are assigned.
        int index = Random.Range(0, footstepSounds.Length);
        audioSource.clip = footstepSounds[index]; // assign selected clip
        audioSource.pitch = Random.Range(minPitch, maxPitch); // random pitch
        audioSource.volume = Random.Range(minVolume, maxVolume); // random volume
        audioSource.PlayOneShot(audioSource.clip);
    }

    private bool IsGrounded()
    {
        // The ray starts at the object's origin, so that origin must sit within
        // groundCheckDistance of the ground.
        return Physics.Raycast(transform.position, Vector3.down, groundCheckDistance);
    }
}
