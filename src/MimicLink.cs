/*
 * Copies a velocity into the mimic every frame, from the NavMeshAgent and then the Rigidbody; when
 * both are set, the Rigidbody's wins.
 */
using UnityEngine;
using MimicSpace;
using UnityEngine.AI;

public class MimicLink : MonoBehaviour
{
    public Mimic mimic;
    public NavMeshAgent navMeshAgent;
    public Rigidbody rb;

    void Update()
    {
        if (navMeshAgent != null)
        {
            mimic.velocity = navMeshAgent.velocity;
        }
        if (rb != null)
        {
            mimic.velocity = rb.linearVelocity;
        }
    }
}
