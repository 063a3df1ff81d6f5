/*
 * When hit by an object on layer 10 or 11 at a relative speed of at least requiredImpactForce,
 * spawns brokenVersion in its place (if one is set) and destroys itself.
 */
using UnityEngine;

public class BreakableProp : MonoBehaviour
{
    [Header("Prop Settings")]
    public GameObject brokenVersion;
    public float requiredImpactForce = 3f;

    void OnCollisionEnter(Collision collision)
    {
        int layer = collision.gameObject.layer;

        if (layer == 10 || layer == 11)
        {
            if (collision.relativeVelocity.magnitude >= requiredImpactForce)
            {
                Break();
            }
        }
    }

    void Break()
    {
        if (brokenVersion != null)
        {
            Instantiate(brokenVersion, transform.position, transform.rotation);
        }

        Destroy(gameObject);
    }
}
