/*
 * Copies the Rigidbody's velocity into the mimic every frame.
 */
using UnityEngine;
using MimicSpace;

public class MimicRBLink : MonoBehaviour
{
    public Mimic mimic;
    public Rigidbody rb;

    void Update()
    {
        mimic.velocity = rb.linearVelocity;
    }
}
