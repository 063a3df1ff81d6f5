/*
 * Reports a pickup to GameController when the player touches it, then destroys itself.
 */
using UnityEngine;

public class Collectible : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            GameController.Singleton.Collect();
            Destroy(gameObject);
        }
    }
}
