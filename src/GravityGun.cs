/*
 * Lets the player pick up a physics body at the screen centre, hold it in front of the camera, and
 * then drop it or throw it. Start creates a hold point as a child of the camera. Update reads the
 * mouse: right button grabs or drops, left button throws. Grab attaches a ConfigurableJoint at
 * reduced strength, and a coroutine ramps its drives up to full. FixedUpdate keeps moving the
 * joint's world anchor onto the hold point, and drops the body if it ends up more than
 * releaseDistance away. The fields grabbedRB and joint are set together in Grab and cleared
 * together in LetGo.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class GravityGun : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs, because Start parents the hold point to this camera.
    /// </summary>
    public Camera cam;
    public TMP_Text Crosshair;
    [Header("Settings")]
    public float pickupRange = 10f;
    public float holdDistance = 3f;
    public float releaseDistance = 15f;
    public float throwForce = 15f;

    [Header("Joint Settings")]
    public float basePositionSpring = 5000f;
    public float basePositionDamper = 100f;
    public float baseRotationSpring = 2000f;
    public float baseRotationDamper = 50f;
    public float pickupEaseTime = 0.3f;

    /// <summary>
    /// Non-null exactly while something is held, and Update and FixedUpdate both branch on it.
    /// </summary>
    [HideInInspector] public Rigidbody grabbedRB;

    private ConfigurableJoint joint;
    /// <summary>
    /// Child of the camera, so it follows the view without being moved by hand.
    /// </summary>
    private Transform holdPoint;
    /// <summary>
    /// Kept so a new grab can stop a ramp still running from the previous grab.
    /// </summary>
    private Coroutine springEaseRoutine;

    void Start()
    {
        holdPoint = new GameObject("HoldPoint").transform;
        holdPoint.SetParent(cam.transform);
        holdPoint.localPosition = new Vector3(0f, 0f, holdDistance);
    }

    void Update()
    {
        Crosshair.text = grabbedRB ? "o" : "+";

        if (Input.GetMouseButtonDown(1))
        {
            if (grabbedRB)
                LetGo();
            else
            {
                Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                // Casts against every layer and ignores triggers. A hit counts only if its object
                // is on layer 10 and the hit collider's own GameObject has a Rigidbody.
                if (Physics.Raycast(ray, out RaycastHit hit, pickupRange, ~0, QueryTriggerInteraction.Ignore)
                    && hit.transform.gameObject.layer == 10
                    && hit.collider.TryGetComponent(out Rigidbody rb))
                {
                    Grab(rb, hit.point);
                }
            }
        }
        else if (grabbedRB && Input.GetMouseButtonDown(0))
        {
            // The reference is copied first because LetGo sets grabbedRB to null.
            Rigidbody throwRB = grabbedRB;
            LetGo();
            throwRB.AddForce(cam.transform.forward * throwForce, ForceMode.Impulse);
        }

        // Reapplied every frame, so changes to holdDistance take effect while playing.
        if (holdPoint)
            holdPoint.localPosition = new Vector3(0f, 0f, holdDistance);
    }

    void Grab(Rigidbody body, Vector3 hitPoint)
    {
        grabbedRB = body;
        grabbedRB.useGravity = false;
        grabbedRB.isKinematic = false;
        // Held bodies move to layer 11, so they fail the layer-10 test on the grab raycast. LetGo
        // puts them back on layer 10.
        grabbedRB.gameObject.layer = 11;

        joint = grabbedRB.gameObject.AddComponent<ConfigurableJoint>();
        // With no connected body, connectedAnchor is a world position, which is why FixedUpdate
        // rewrites it every physics step.
        joint.connectedBody = null;
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedAnchor = holdPoint.position;
        // The anchor is the hit point in the body's local space, so the body is pulled by the spot
        // that was clicked.
        joint.anchor = grabbedRB.transform.InverseTransformPoint(hitPoint);

        // Mass below 1 counts as 1, so light bodies never get drives stronger than the base. For
        // example, mass 4 starts with a position spring of 5000 / 4 * 0.1 = 125.
        float massScale = Mathf.Max(1f, grabbedRB.mass);
        ApplyJointDrives(joint,
            basePositionSpring / massScale * 0.1f,
            basePositionDamper / massScale * 0.1f,
            baseRotationSpring / massScale * 0.1f,
            baseRotationDamper / massScale * 0.1f);

        if (springEaseRoutine != null)
            StopCoroutine(springEaseRoutine);
        springEaseRoutine = StartCoroutine(EaseInJointStrength(joint, massScale));
    }


    /// <summary>
    /// Raises each drive from 10% to 100% of its base over pickupEaseTime, one step per physics
    /// step, always divided by massScale. With 0.3 s and a 0.02 s step that is 15 steps. Mathf.Lerp
    /// clamps a t that overshoots to 1. The loop ends early once LetGo destroys the joint.
    /// </summary>
    IEnumerator EaseInJointStrength(ConfigurableJoint joint, float massScale)
    {
        float t = 0f;
        while (t < pickupEaseTime && joint != null)
        {
            t += Time.fixedDeltaTime;
            float lerp = t / pickupEaseTime;

            float posSpring = Mathf.Lerp(basePositionSpring * 0.1f, basePositionSpring, lerp) / massScale;
            float posDamper = Mathf.Lerp(basePositionDamper * 0.1f, basePositionDamper, lerp) / massScale;
            float rotSpring = Mathf.Lerp(baseRotationSpring * 0.1f, baseRotationSpring, lerp) / massScale;
            float rotDamper = Mathf.Lerp(baseRotationDamper * 0.1f, baseRotationDamper, lerp) / massScale;

            ApplyJointDrives(joint, posSpring, posDamper, rotSpring, rotDamper);
            yield return new WaitForFixedUpdate();
        }
    }

    void ApplyJointDrives(ConfigurableJoint j, float posSpring, float posDamper, float rotSpring, float rotDamper)
    {
        var posDrive = new JointDrive
        {
            positionSpring = posSpring,
            positionDamper = posDamper,
            maximumForce = Mathf.Infinity
        };
        // The same drive acts on all three linear axes, and an infinite maximum force leaves only
        // the spring and damper values limiting the pull.
        j.xDrive = j.yDrive = j.zDrive = posDrive;

        var rotDrive = new JointDrive
        {
            positionSpring = rotSpring,
            positionDamper = rotDamper,
            maximumForce = Mathf.Infinity
        };
        j.rotationDriveMode = RotationDriveMode.Slerp;
        j.slerpDrive = rotDrive;
    }

    public void LetGo()
    {
        // Returns at once when nothing is held, so extra calls do nothing.
        if (!grabbedRB) return;
        grabbedRB.gameObject.layer = 10;
        grabbedRB.useGravity = true;
        if (joint) Destroy(joint);
        grabbedRB = null;
        joint = null;
    }

    void FixedUpdate()
    {
        if (grabbedRB && joint)
        {
            joint.connectedAnchor = holdPoint.position;
            // Gives up the hold if the body is blocked or dragged more than releaseDistance away
            // from the hold point.
            if (Vector3.Distance(grabbedRB.position, holdPoint.position) > releaseDistance)
                LetGo();
        }
    }
}
