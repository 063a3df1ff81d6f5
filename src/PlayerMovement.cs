/*
 * A Rigidbody first-person controller: Update reads mouse look and keys into fields, and
 * FixedUpdate turns those fields into forces according to state. Look turns the camera on both
 * axes but the orientation transform only on yaw, so walking moves along the flat facing while
 * flying and climbing follow the camera's full forward. GroundCheck runs at the start of each
 * physics tick; its grounded flag picks the drag and force scale there and gates the jump test in
 * Update. StartClimbing and StopClimbing are public entry points that switch state and built-in
 * gravity together.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [Header("Movement")]
    public float walkSpeed = 3.25f;
    public float sprintSpeed = 5f;

    public float groundDrag = 2;
    public float floatingDrag = 1;

    /// <summary>
    /// Set every unpaused frame from the sprint and crouch keys; for example, sprinting while
    /// crouched gives 5 × 0.5 = 2.5.
    /// </summary>
    private float moveSpeed;
    /// <summary>
    /// Cleared on a jump and restored by ResetJump after jumpCooldown, so holding the jump key
    /// fires at most once per cooldown while grounded.
    /// </summary>
    private bool readyToJump;
    /// <summary>
    /// Extra downward force applied on each walking tick; it is halved on slopes, where built-in
    /// gravity is turned off.
    /// </summary>
    public float addGravity = 30f;

    [Header("Keybinds")]
    public KeyCode jumpKey = KeyCode.Space;
    public KeyCode sprintKey = KeyCode.LeftShift;
    public KeyCode crouchKey = KeyCode.LeftControl;

    public float jumpForce = 20f;
    public float jumpCooldown = 0.25f;
    public float airMultiplier = 0.55f;

    [Header("Crouching")]
    public float crouchSpeedModifier = 0.5f;

    [Header("Ground Check")]
    public float groundCheckRadius = 0.45f;
    public float groundCheckDistance = 0.2f;
    public LayerMask layerMask;
    private bool grounded;

    [Header("Slopes")]
    public float maxSlopeAngle = 40;
    public float minSlopeAngle = 10;
    private RaycastHit slopeRaycastHit;
    
    private float horizontalInput;
    private float verticalInput;

    private Vector3 moveDirection;

    private Rigidbody rb;

    /// <summary>
    /// While true, Update skips look and input reading, but FixedUpdate keeps running with the last
    /// input values read.
    /// </summary>
    public bool Paused;

    [Header("Look")]
    public float sensitivity = 50f;
    public GameObject playerCam;
    public Transform orientation;
    /// <summary>
    /// Camera pitch in degrees, accumulated and clamped to [-90, 90]; yaw is instead read back from
    /// the camera's current rotation each frame.
    /// </summary>
    private float xRotation;
    private float desiredX;

    public enum State
    { walking, flying, climbing }

    public State state = State.walking;

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;

        rb = GetComponent<Rigidbody>();
        // Stops physics from tipping the body; facing changes only through Look and the
        // orientation transform.
        rb.freezeRotation = true;

        readyToJump = true;

    }

    private void Update()
    {
        if(Paused) return;

        Look();
        UserInputs();
    }

    private void FixedUpdate()
    {
        GroundCheck();
        if (state == State.walking) Walking();
        else if (state == State.flying) Flying();
        else if (state == State.climbing) Climbing();
    }

    private void Walking()
    {
        MovePlayer();

        if (grounded)
            rb.linearDamping = groundDrag;
        else
            rb.linearDamping = floatingDrag;
    }

    private void Flying()
    {
        FlyPlayer();
        rb.linearDamping = floatingDrag;
    }

    public void StartClimbing()
    {
        rb.useGravity = false;
        state = State.climbing;
    }

    public void StopClimbing()
    {
        rb.useGravity = true;
        state = State.walking;
    }

    /// <summary>
    /// Reuses the camera-relative movement of flying but with ground drag; because StartClimbing
    /// turned gravity off, looking up and pressing forward moves the body upward.
    /// </summary>
    private void Climbing()
    {
        FlyPlayer();
        rb.linearDamping = groundDrag;
    }

    private void UserInputs()
    {
        horizontalInput = Input.GetAxisRaw("Horizontal");
        verticalInput = Input.GetAxisRaw("Vertical");

        if (Input.GetKey(sprintKey))
        {
            moveSpeed = sprintSpeed;
        }
        else
        {
            moveSpeed = walkSpeed;
        }

        // crouching
        if (Input.GetKey(crouchKey))
        {
            // Applied after the walk or sprint choice, so crouching scales whichever speed was
            // picked.
            moveSpeed *= crouchSpeedModifier;
        }

        if (Input.GetKeyDown(crouchKey))
        {
            // Halves the vertical scale on the frame the key is pressed; GroundCheck reads this
            // scale, so its cast shortens too.
            transform.localScale =
            new Vector3(transform.localScale.x, 0.5f, transform.localScale.z);

            // keeps player stuck to ground
            if (grounded)
                rb.AddForce(Vector3.down * 0.02f, ForceMode.Impulse);
        }

        if (Input.GetKeyUp(crouchKey))
        {
            transform.localScale =
            new Vector3(transform.localScale.x, 1f, transform.localScale.z);
        }

        // jump
        if (Input.GetKey(jumpKey) && readyToJump && grounded)
        {
            readyToJump = false;
            Jump();
            Invoke(nameof(ResetJump), jumpCooldown);
        }

    }

    private void Look()
    {
        // Mouse delta is scaled by sensitivity and the fixed time step; with a 0.02 s step and
        // sensitivity 50, one unit of delta turns one degree.
        float mouseX = Input.GetAxisRaw("Mouse X") * sensitivity * Time.fixedDeltaTime;
        float mouseY = Input.GetAxisRaw("Mouse Y") * sensitivity * Time.fixedDeltaTime;

        desiredX = playerCam.transform.localRotation.eulerAngles.y + mouseX;

        // Subtracting mouseY makes moving the mouse up pitch the camera up.
        xRotation = Mathf.Clamp(xRotation - mouseY, -90f, 90f);

        playerCam.transform.localRotation = Quaternion.Euler(xRotation, desiredX, 0);
        orientation.transform.localRotation = Quaternion.Euler(0, desiredX, 0);
    }

    private void MovePlayer()
    {
        moveDirection = orientation.forward * verticalInput + orientation.right * horizontalInput;
        // Normalizing stops diagonal input from being faster than straight input; zero input stays
        // zero.
        moveDirection = moveDirection.normalized;
        float grav = addGravity; 
        if (OnSlope())
        {
            // Projecting onto the slope plane makes the force follow the surface; walkSpeed 3.25
            // gives 32.5 m/s² along it.
            rb.AddForce(GetSlopeMoveDirection() * moveSpeed * 10f, ForceMode.Acceleration);
            grav = addGravity / 2;
        }
        else if (grounded)
            rb.AddForce(moveDirection * moveSpeed * 10f, ForceMode.Acceleration);
        else
            rb.AddForce(moveDirection * moveSpeed * 10f * airMultiplier, ForceMode.Acceleration);

        rb.AddForce(Vector3.down * grav, ForceMode.Force);
        // On a slope, built-in gravity is off so the body does not slide while standing, and the
        // halved extra force still holds it to the surface.
        rb.useGravity = !OnSlope();
    }

    private void FlyPlayer()
    {
        moveDirection = playerCam.transform.forward * verticalInput + playerCam.transform.right * horizontalInput;
        moveDirection = moveDirection.normalized;

        // on ground
        if (grounded)
            rb.AddForce(moveDirection * moveSpeed * 10f, ForceMode.Acceleration);

        // in air
        else
            rb.AddForce(moveDirection * moveSpeed * 10f * airMultiplier, ForceMode.Acceleration);
    }

    /// <summary>
    /// Zeroes vertical velocity before the upward impulse, so each jump reaches the same height
    /// whether the body was rising or falling.
    /// </summary>
    private void Jump()
    {
        // reset y velocity
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        rb.AddForce(transform.up * jumpForce, ForceMode.Impulse);
    }
    private void ResetJump()
    {
        readyToJump = true;
    }
    private bool OnSlope()
    {
        // A 1.15 m downward ray that ignores trigger colliders; the hit it stores is reused by
        // GetSlopeMoveDirection.
        if (Physics.Raycast(transform.position, Vector3.down, out slopeRaycastHit, 1.15f, layerMask, QueryTriggerInteraction.Ignore))
        {
            float angle = Vector3.Angle(Vector3.up, slopeRaycastHit.normal);
            // Both bounds are exclusive: surfaces at 10° or less count as flat and those at 40° or
            // more as too steep, so both use the normal ground or air force.
            return angle > minSlopeAngle && angle < maxSlopeAngle;
        }

        return false;
    }
    private Vector3 GetSlopeMoveDirection()
    {
        // Uses the normal from the most recent OnSlope call, which MovePlayer makes just before
        // calling this.
        return Vector3.ProjectOnPlane(moveDirection, slopeRaycastHit.normal).normalized;
    }

    private void GroundCheck()
    {
        float playerHeight = transform.localScale.y;
        Vector3 origin = transform.position + Vector3.up * 0.01f; // slightly above feet
        // At scale 1 the cast reaches 0.5 + 0.2 = 0.7 m; crouched at 0.5 it reaches 0.45 m.
        float maxDist = playerHeight / 2f + groundCheckDistance;

        grounded = Physics.SphereCast(origin, groundCheckRadius, Vector3.down,
                                      out RaycastHit hit, maxDist, layerMask,
                                      QueryTriggerInteraction.Ignore);
    }

    void OnDrawGizmosSelected()
    {
        float playerHeight = transform.localScale.y;
        Vector3 origin = transform.position + Vector3.up * 0.01f;
        float maxDist = playerHeight / 2f + groundCheckDistance;

        Gizmos.color = grounded ? Color.green : Color.red;
        // Draws the sphere at the far end of the ground cast, green when the last check found
        // ground.
        Gizmos.DrawWireSphere(origin + Vector3.down * maxDist, groundCheckRadius);
    }
}
