using UnityEngine;

/// <summary>
/// Holds one matching fuse; lights are on only while a fuse sits in it kinematically.
/// </summary>
public class FuseBox2 : MonoBehaviour
{
    [Header("Fusebox Settings")]
    public string requiredFuseId = "DefaultFuse"; // Must match fuse's ID
    public Transform insertPoint;                 // Optional: fuse snaps here

    public GameObject lightsContainer;  // to manage the light cluster
    public GameObject reverseContainer;  // to manage the reverse cluster

    private Fuse2 currentFuse;
    private Rigidbody currentFuseRb;

    /// <summary>
    /// Starts with no fuse: lights off, reverse cluster on.
    /// </summary>
    private void Start()
    {
        if (lightsContainer != null)
        {
            lightsContainer.SetActive(false);
        }

        if (reverseContainer != null)
        {
            reverseContainer.SetActive(true);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Only one fuse is accepted at a time.
        if (currentFuse == null && other.TryGetComponent(out Fuse2 otherFuse))
        {
            var rb = otherFuse.GetComponent<Rigidbody>();
            // The fuse needs a Rigidbody, and only one with gravity on is accepted.
            if (rb.useGravity && otherFuse.fuseId == requiredFuseId)
            {
                InsertFuse(otherFuse);
                Debug.Log("TOTO");
            }
        }
    }

    private void Update()
    {
        // Check if fuse was removed
        if (currentFuse == null) return;

        // A fuse made non-kinematic again counts as removed, which turns the lights off and the
        // reverse cluster on.
        if (!currentFuseRb.isKinematic)
        {
            currentFuse = null;
            currentFuseRb = null;

            if (lightsContainer != null)
            {
                lightsContainer.SetActive(false);
            }
            if (reverseContainer != null)
            {
                reverseContainer.SetActive(true);
            }
        }
    }

    private void InsertFuse(Fuse2 fuse)
    {
        currentFuse = fuse;
        currentFuseRb = fuse.GetComponent<Rigidbody>();

        // The fuse is held kinematically whether or not it snaps, so Update does not count it as
        // removed.
        currentFuseRb.isKinematic = true;
        if (insertPoint != null)
        {
            // Snap to position and rotation
            fuse.transform.position = insertPoint.position;
            fuse.transform.rotation = insertPoint.rotation;
        }

        if (lightsContainer != null)
        {
            lightsContainer.SetActive(true);
        }

        if (reverseContainer != null)
        {
            reverseContainer.SetActive(false);
        }


        Debug.Log($"Fuse '{fuse.fuseId}' inserted. Lights ON.");
    }
}
