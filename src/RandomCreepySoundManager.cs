/*
 * Plays a random clip from creepySounds every minDelay to maxDelay seconds at a random horizontal
 * spot around the main camera. Each sound gets its own temporary object with a fully 3D
 * AudioSource, destroyed a second after the clip ends.
 */
using UnityEngine;
using System.Collections;

public class RandomCreepySoundManager : MonoBehaviour
{
    public AudioClip[] creepySounds;
    public float minDelay = 10f;
    public float maxDelay = 30f;
    public float minDistance = 25f;
    public float maxDistance = 50f;
    public float sourceVolume = 0.5f;

    private Transform player;

    void Start()
    {
        // Camera.main is read once here, so sounds stay placed around this camera even if another
        // later becomes main.
        player = Camera.main.transform;
        StartCoroutine(PlayCreepySounds());
    }

    private IEnumerator PlayCreepySounds()
    {
        while (true)
        {
            // Random.Range on floats includes both ends, so with the defaults each wait is 10 to
            // 30 seconds.
            float delay = Random.Range(minDelay, maxDelay);
            yield return new WaitForSeconds(delay);
            PlayRandomCreepySound();
        }
    }

    private void PlayRandomCreepySound()
    {
        if (creepySounds.Length == 0) return;

        AudioClip clip = creepySounds[Random.Range(0, creepySounds.Length)];
        // The direction is flattened before it is scaled, so the point lies minDistance to
        // maxDistance from the player.
        Vector3 direction = Random.onUnitSphere;
        direction.y = 0f;
        Vector3 spawnPoint = player.position + direction.normalized * Random.Range(minDistance, maxDistance);
        spawnPoint.y = player.position.y; // Keep sound at player's height

        GameObject soundObject = new GameObject("CreepySound");
        soundObject.transform.position = spawnPoint;
        AudioSource source = soundObject.AddComponent<AudioSource>();

        source.clip = clip;
        source.spatialBlend = 1f;
        source.volume = sourceVolume;
        source.minDistance = 3f;
        source.maxDistance = maxDistance + 5f;
        source.Play();

        Destroy(soundObject, clip.length + 1f);
    }
}
