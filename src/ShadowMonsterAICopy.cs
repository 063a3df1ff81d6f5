/*
 * Drives a monster on a NavMeshAgent through a state machine with four states: Wander, Watch,
 * Chase and Flee. Update advances the shared timers, runs the handler for the current state, then
 * plays footsteps. Wander roams to random NavMesh points and moves to Watch when it sees the
 * player. If it hears the player moving fast, it enters a listening form of Watch flagged by
 * isListening. When the haunt timer runs out, it warps behind the player and flees. Watch turns
 * toward the player, then picks Chase or Flee at random. Chase follows the player until sight has
 * been lost for loseSightTime and then flees, and Flee returns to Wander on arrival. The Enter and
 * Start methods reset stateTimer and set the agent, the audio loop and the footstep volume.
 */
using UnityEngine;
using UnityEngine.AI;

public class ShadowMonsterAICopy : MonoBehaviour
{
    /// <summary>
    /// Listening has no state of its own; it is Watch with isListening set.
    /// </summary>
    public enum State { Wander, Watch, Chase, Flee }
    public State currentState = State.Wander;

    [Header("References")]
    public Transform player;
    public NavMeshAgent agent;
    private float wanderTimer;

    [Header("Wander (stalk)")]
    public float wanderRadius = 12f;
    public float wanderInterval = 3f;
    public float wanderSpeed = 2f;

    [Header("Detection (line of sight)")]
    public float detectRange = 14f;
    public float fieldOfView = 90f;
    public float monsterEyeHeight = 1.8f;
    public float playerEyeHeight = 1f;
    /// <summary>
    /// Sight counts only if the first collider this mask lets the ray hit belongs to the player or
    /// one of its children.
    /// </summary>
    public LayerMask raycastMask = ~0;

    [Header("Hearing")]
    public float hearVelocity = 3.5f;
    public float hearRange = 12f;
    public float listenTime = 2f;
    public float hearTime = 1f;

    [Header("Watch")]
    public float watchTime = 1.2f;
    public float lookSpeed = 8f;
    [Range(0f, 1f)] public float watchToFleeChance = 0.5f;

    [Header("Chase / Flee")]
    public float chaseSpeed = 6f;
    public float fleeSpeed = 8f;
    public float loseSightTime = 2.5f;

    [Header("Audio")]
    public AudioSource sfxSource;
    public AudioSource loopSource;
    public AudioSource footstepsSource;

    public AudioClip stalkLoop;
    public AudioClip watchClip;
    public AudioClip fleeClip;
    public AudioClip[] chaseGrowls;
    public AudioClip[] footstepClips;

    public float footstepVolumeWander = 0.3f;
    public float footstepVolumeChase = 0.75f;
    public float stepDistance = 2f;

    [Header("Flee Settings")]
    public float initialFleeStep = 12f;
    public int fleeSteps = 3;
    public float angleSpread = 30f;
    public int anglesPerStep = 3;
    public float sampleMaxDistance = 4f;
    public int fallbackRandomAttempts = 10;
    public float fallbackRadius = 25f;

    /// <summary>
    /// Counts down in every state but is only checked in Wander.
    /// </summary>
    private float hauntTimer;
    /// <summary>
    /// Time since the last Enter or Start method or DecideChaseOrFlee call. The watch, listen and
    /// chase timings all read it.
    /// </summary>
    private float stateTimer;
    private float loseSightTimer;
    private float growlTimer;
    /// <summary>
    /// Where the last footstep sound played; the next one needs stepDistance of travel from here.
    /// </summary>
    private Vector3 lastStepPos;

    [Header("Haunting")]
    public float hauntMinDelay = 15f;
    public float hauntMaxDelay = 30f;

    public float minChaseDelay = 0.1f;
    public float maxChaseDelay = 1f;
    private float hearTimer = 0f;
    /// <summary>
    /// Selects the listening branch of UpdateWatch, and is cleared whenever that branch leaves.
    /// </summary>
    private bool isListening = false;


    void Start()
    {
        if (agent == null)
            agent = GetComponent<NavMeshAgent>();

        currentState = State.Wander;
        // With the default 3 s interval, the first interval-driven retarget comes after 1.5 to 3 s
        // instead of exactly 3 s.
        wanderTimer = Random.Range(0f, wanderInterval * 0.5f);
        hauntTimer = Random.Range(hauntMinDelay, hauntMaxDelay);

        footstepsSource.volume = footstepVolumeWander;

        PlayLoop(stalkLoop);
    }

    void Update()
    {
        stateTimer += Time.deltaTime;
        hauntTimer -= Time.deltaTime;

        switch (currentState)
        {
            case State.Wander: UpdateWander(); break;
            case State.Watch: UpdateWatch(); break;
            case State.Chase: UpdateChase(); break;
            case State.Flee: UpdateFlee(); break;
        }

        // Runs after the state handler in every state, so steps follow whatever movement that
        // handler set up.
        HandleFootsteps();
    }

    // ---------------- WANDER ----------------
    void UpdateWander()
    {
        agent.speed = wanderSpeed;

        wanderTimer += Time.deltaTime;
        // A new target is picked on the interval, when there is no path and none is being
        // computed, or when the monster is nearly there, so it never stands idle.
        if (wanderTimer >= wanderInterval || (!agent.hasPath && !agent.pathPending) || agent.remainingDistance < 0.5f)
        {
            wanderTimer = 0f;
            Vector3 destination = RandomNavSphere(transform.position, wanderRadius, NavMesh.AllAreas);
            agent.isStopped = false;
            agent.SetDestination(destination);
        }

        // Sight beats hearing, and hearing beats haunting. The haunt only fires on a frame where
        // the monster neither sees nor hears the player.
        if (IsPlayerInLineOfSight())
            EnterWatch();
        else if (CanHearPlayer() && !isListening)
            EnterListen();
        else if (hauntTimer <= 0f)
        {
            hauntTimer = Random.Range(hauntMinDelay, hauntMaxDelay);
            TryHauntPlayer();
        }

    }

    private void EnterWander()
    {
        currentState = State.Wander;
        stateTimer = 0f;
        agent.isStopped = false;
        PlayLoop(stalkLoop);
        footstepsSource.volume = footstepVolumeWander;
    }

    // ---------------- WATCH ----------------
    private void EnterWatch()
    {
        currentState = State.Watch;
        stateTimer = 0f;
        agent.isStopped = true;
        // Clearing the path stops the agent in place while it watches.
        agent.ResetPath();

        PlayOneShot(watchClip);
        StopLoop();
    }

    /// <summary>
    /// Same stop and audio as EnterWatch, but it also resets hearTimer and sets isListening, so
    /// UpdateWatch runs the listening branch.
    /// </summary>
    private void EnterListen()
    {
        currentState = State.Watch;
        stateTimer = 0f;
        hearTimer = 0f;
        isListening = true;
        agent.isStopped = true;
        agent.ResetPath();
        PlayOneShot(watchClip);
        StopLoop();
    }

    void UpdateWatch()
    {
        // hearTimer only grows on frames when the player is heard and is not reset in between.
        // With the defaults, 1 s of hearing in total within 2 s of listening starts a chase. The
        // hearing check comes first, so on a tie it wins over returning to Wander.
        if (isListening)
        {
            if (CanHearPlayer())
                hearTimer += Time.deltaTime;

            if (hearTimer >= hearTime)
            {
                isListening = false;
                footstepsSource.volume = footstepVolumeChase;
                StartChase();
            }

            else if (stateTimer >= listenTime)
            {
                isListening = false;
                EnterWander();
            }
            return;
        }

        // The target is flattened to the monster's own height, so it only turns around the
        // vertical axis.
        Vector3 flatDir = new Vector3(player.position.x, transform.position.y, player.position.z) - transform.position;
        if (flatDir.sqrMagnitude > 0.0001f)
        {
            Quaternion targetRot = Quaternion.LookRotation(flatDir.normalized);
            // Moves a share of deltaTime * lookSpeed toward the target each frame, about 0.13 at
            // 60 fps with lookSpeed 8, so the turn eases in.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * lookSpeed);
        }

        // Losing sight ends the watch early with the same random choice as running out of
        // watchTime.
        if (!IsPlayerInLineOfSight())
        {
            DecideChaseOrFlee();
            return;
        }

        if (stateTimer >= watchTime)
        {
            DecideChaseOrFlee();
        }
    }

    private void DecideChaseOrFlee()
    {
        stateTimer = 0f;

        // Random.value is in [0, 1], so a chance of 0.5 sends about half the decisions to Flee.
        bool fleeDecision = Random.value < watchToFleeChance;

        footstepsSource.volume = footstepVolumeChase;

        if (fleeDecision)
            StartFlee();
        else
            StartChase();
    }

    private void StartFlee()
    {
        // If no reachable flee point is found, the monster goes back to Wander instead.
        if (FindValidFleePoint(out Vector3 fleePoint))
        {
            currentState = State.Flee;
            agent.isStopped = false;
            agent.speed = fleeSpeed;
            agent.SetDestination(fleePoint);

            PlayOneShot(fleeClip);
            StopLoop();
        }
        else
        {
            EnterWander();
        }
    }

    // ---------------- CHASE ----------------
    private void StartChase()
    {
        currentState = State.Chase;
        loseSightTimer = 0f;
        // The agent stays stopped here, and UpdateChase releases it once the start delay has
        // passed.
        agent.isStopped = true;
        stateTimer = 0f;

        if (chaseGrowls.Length > 0)
        {
            PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            growlTimer = Random.Range(5f, 10f);
        }
    }

    void UpdateChase()
    {
        // A new delay is drawn every frame and compared with stateTimer. With the defaults,
        // movement starts somewhere between 0.1 s and 1 s after StartChase, and the monster turns
        // toward the player until then.
        float chaseDelay = Random.Range(minChaseDelay, maxChaseDelay);

        if (stateTimer < chaseDelay)
        {
            Vector3 flatDirDelay = new Vector3(player.position.x, transform.position.y, player.position.z) - transform.position;
            if (flatDirDelay.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.Slerp(
                    transform.rotation,
                    Quaternion.LookRotation(flatDirDelay.normalized),
                    Time.deltaTime * lookSpeed);
            return;
        }

        agent.isStopped = false;
        agent.speed = chaseSpeed;
        // The destination is reset to the player's current position every frame.
        agent.SetDestination(player.position);

        if (IsPlayerInLineOfSight())
            loseSightTimer = 0f;
        else
        {
            loseSightTimer += Time.deltaTime;
            // StartFlee can fall through to Wander when no flee point exists.
            if (loseSightTimer >= loseSightTime)
                StartFlee();
        }

        growlTimer -= Time.deltaTime;
        if (growlTimer <= 0f && chaseGrowls.Length > 0)
        {
            PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            growlTimer = Random.Range(5f, 10f);
        }
    }

    // ---------------- FLEE ----------------
    void UpdateFlee()
    {
        // remainingDistance is only trusted once no path is still being computed. The 0.1 margin
        // covers an agent that stops just short of stoppingDistance.
        if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance + 0.1f)
            EnterWander();
    }

    // ---------------- DETECTION ----------------
    private bool IsPlayerInLineOfSight()
    {
        if (player == null) return false;

        Vector3 monsterEye = transform.position + Vector3.up * monsterEyeHeight;
        Vector3 playerEye = player.position + Vector3.up * playerEyeHeight;

        Vector3 toPlayer = playerEye - monsterEye;
        float distance = toPlayer.magnitude;

        if (distance > detectRange)
            return false;

        // The angle uses the full eye-to-eye vector, so height difference counts too. With
        // fieldOfView 90, the player must be within 45 degrees of forward.
        float angle = Vector3.Angle(transform.forward, toPlayer);
        if (angle > fieldOfView / 2f)
            return false;

        Vector3 dir = toPlayer / distance;
        RaycastHit hit;
        // The ray stops at the player's eye point. Seeing nothing, or hitting anything other than
        // the player or its children, both count as not visible.
        if (Physics.Raycast(monsterEye, dir, out hit, distance, raycastMask))
        {
            return hit.transform == player || hit.transform.IsChildOf(player);
        }

        return false;
    }

    private bool CanHearPlayer()
    {
        if (player == null) return false;

        float dist = Vector3.Distance(transform.position, player.position);
        if (dist > hearRange) return false;

        // Hearing needs the player to have a Rigidbody moving faster than hearVelocity within
        // hearRange.
        Rigidbody playerRb = player.GetComponent<Rigidbody>();
        return playerRb.linearVelocity.magnitude > hearVelocity;
    }

    // ---------------- FLEE SEARCH ----------------
    private bool FindValidFleePoint(out Vector3 result)
    {
        result = Vector3.zero;

        // The flee direction points horizontally away from the player. When the two are almost on
        // top of each other, it uses the monster's forward instead.
        Vector3 fleeDirection = transform.position - player.position;
        fleeDirection.y = 0f;
        if (fleeDirection.sqrMagnitude < 0.01f)
            fleeDirection = transform.forward;

        fleeDirection.Normalize();

        NavMeshPath testPath = new NavMeshPath();

        // Nearest ring first. The defaults try distances 12, 24 and 36 at -30, 0 and +30 degrees,
        // nine candidates in all. Each one is snapped to the NavMesh within sampleMaxDistance and
        // accepted only if it has a complete path.
        for (int step = 1; step <= fleeSteps; step++)
        {
            float distance = initialFleeStep * step;

            for (int i = 0; i < anglesPerStep; i++)
            {
                // With one angle per step t is 0, so the single candidate lies at -angleSpread.
                float t = anglesPerStep == 1 ? 0f : (float)i / (anglesPerStep - 1);
                float signedAngle = Mathf.Lerp(-angleSpread, angleSpread, t);

                Vector3 dir = Quaternion.Euler(0f, signedAngle, 0f) * fleeDirection;

                NavMeshHit navHit;
                if (NavMesh.SamplePosition(transform.position + dir * distance, out navHit, sampleMaxDistance, NavMesh.AllAreas))
                {
                    Vector3 candidate = navHit.position;

                    if (NavMesh.CalculatePath(transform.position, candidate, NavMesh.AllAreas, testPath))
                    {
                        if (testPath.status == NavMeshPathStatus.PathComplete && testPath.corners.Length > 0)
                        {
                            result = candidate;
                            return true;
                        }
                    }
                }
            }
        }

        // Used only when every ring candidate fails: up to fallbackRandomAttempts random points
        // within fallbackRadius, each needing a complete path.
        for (int a = 0; a < fallbackRandomAttempts; a++)
        {
            Vector3 rnd = RandomNavSphere(transform.position, fallbackRadius, NavMesh.AllAreas);
            if (NavMesh.CalculatePath(transform.position, rnd, NavMesh.AllAreas, testPath))
            {
                if (testPath.status == NavMeshPathStatus.PathComplete && testPath.corners.Length > 0)
                {
                    result = rnd;
                    return true;
                }
            }
        }

        return false;
    }

    // ---------------- HAUNT ----------------
    private void TryHauntPlayer()
    {
        // The target is five units behind the player's facing, snapped to the NavMesh within 2
        // units. If that fails nothing happens, and UpdateWander has already drawn a new delay.
        Vector3 hauntPoint = player.position - player.forward * 5f;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(hauntPoint, out hit, 2f, NavMesh.AllAreas))
        {
            agent.Warp(hit.position);
            StartFlee();
        }
    }

    // ---------------- FOOTSTEPS ----------------
    void HandleFootsteps()
    {
        if (footstepClips == null || footstepClips.Length == 0 || footstepsSource == null)
            return;

        if (agent.velocity.magnitude > 0.05f && agent.hasPath)
        {
            float dist = Vector3.Distance(transform.position, lastStepPos);
            // One step per stepDistance travelled. At stepDistance 2, wander speed 2 gives about
            // one step a second and chase speed 6 about three.
            if (dist >= stepDistance)
            {
                AudioClip clip = footstepClips[Random.Range(0, footstepClips.Length)];
                footstepsSource.PlayOneShot(clip);
                lastStepPos = transform.position;
            }
        }
        else
        {
            // Reset while standing still, so the first step after moving off needs a full
            // stepDistance.
            lastStepPos = transform.position;
        }
    }

    // ---------------- UTIL ----------------
    public static Vector3 RandomNavSphere(Vector3 origin, float dist, int areaMask)
    {
        NavMeshHit hit;
        // Picks a random point inside a sphere of radius dist, including height, and snaps it to
        // the NavMesh within dist. If nothing is found, it returns origin.
        if (NavMesh.SamplePosition(Random.insideUnitSphere * dist + origin, out hit, dist, areaMask))
            return hit.position;
        return origin;
    }

    private void PlayOneShot(AudioClip clip)
    {
        if (sfxSource != null && clip != null)
            sfxSource.PlayOneShot(clip);
    }

    /// <summary>
    /// A null clip silences and clears the loop. The same clip already playing is left running
    /// rather than restarted.
    /// </summary>
    private void PlayLoop(AudioClip clip)
    {
        if (loopSource == null)
            return;

        if (clip == null)
        {
            if (loopSource.isPlaying)
                loopSource.Stop();
            loopSource.clip = null;
            loopSource.loop = false;
            return;
        }

        if (loopSource.clip == clip && loopSource.isPlaying)
            return;

        loopSource.clip = clip;
        loopSource.loop = true;
        loopSource.Play();
    }

    private void StopLoop()
    {
        if (loopSource == null)
            return;
        loopSource.Stop();
        // The clip is cleared, so the next PlayLoop always restarts even if it passes the same
        // clip.
        loopSource.clip = null;
    }

    /// <summary>
    /// Draws the detection range as a yellow sphere and the eye-to-eye ray in green if it reaches
    /// the player, red otherwise. Field of view is not checked here, so green does not mean
    /// IsPlayerInLineOfSight is true.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (player == null) return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectRange);

        Vector3 monsterEye = transform.position + Vector3.up * monsterEyeHeight;
        Vector3 playerEye = player.position + Vector3.up * playerEyeHeight;
        Vector3 toPlayer = playerEye - monsterEye;
        float distance = toPlayer.magnitude;
        // The clamp avoids dividing by zero when both eye points coincide.
        Vector3 dir = toPlayer / Mathf.Max(distance, 0.0001f);

        RaycastHit hit;
        bool hitSomething = Physics.Raycast(monsterEye, dir, out hit, distance, raycastMask);
        Gizmos.color = hitSomething && (hit.transform == player || hit.transform.IsChildOf(player))
            ? Color.green : Color.red;
        Gizmos.DrawLine(monsterEye, monsterEye + dir * Mathf.Min(distance, detectRange));
    }
}
