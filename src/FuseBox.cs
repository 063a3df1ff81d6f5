/*
 * A one-time trigger slot: the first entering object with a Fuse whose ID equals requiredFuseID
 * sets isActivated, hides the door object, shows the plugged-fuse object and is destroyed; later
 * entries are ignored.
 */
using UnityEngine;

public class FuseBox : MonoBehaviour
{
    [Header("Settings")]
    public string requiredFuseID = "MainFuse";
    public GameObject door; // door to toggle
    public GameObject pluggedFuse;
    private bool isActivated = false;

    private void OnTriggerEnter(Collider other)
    {
        if (isActivated) return;

        // Objects with no Fuse component, or with a different ID, are ignored and left in place.
        Fuse fuse = other.GetComponent<Fuse>();
        if (fuse != null && fuse.fuseID == requiredFuseID)
        {
            Debug.Log("Correct fuse inserted!");
            ActivateFusebox();

            Destroy(fuse.gameObject); // consume fuse

        }
    }

    private void ActivateFusebox()
    {
        isActivated = true;

        // toggle door
        if (door != null)
        {
            door.SetActive(false);
            pluggedFuse.SetActive(true);
        }
    }
}
