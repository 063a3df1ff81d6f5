/*
 * When an object tagged Player enters this trigger, calls the game controller's Death.
 */
using UnityEngine;

public class PlayerDeath : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            GameController.Singleton.Death();
        }
    }
}
