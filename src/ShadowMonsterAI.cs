/*
 * A navmesh-driven monster with four states run from Update: it wanders to random points, freezes
 * to watch when it hears or sees the player, then chases or flees, and goes back to wandering when
 * a flee ends or a watch times out. stateTimer is shared by all states and reset whenever a state
 * is entered. hauntTimer counts down all the time but is acted on only while wandering, when it
 * warps the monster behind the player and makes it flee. Sight is tested by range, view cone and
 * raycast, and hearing by the player's speed, read from its Rigidbody or CharacterController.
 * Three audio sources carry one-shot state cues, a stalking loop that stops outside Wander, and
 * footsteps spaced by distance.
 */
using UnityEngine;
using UnityEngine.AI;

public class ShadowMonsterAI : MonoBehaviour
{
    public enum State { Wander, Watch, Chase, Flee }
    public State currentState = State.Wander;

    [Header("References")]
    public Transform player;
    public NavMeshAgent agent;

    [Header("Wander (stalk)")]
    public float wanderRadius = 12f;
    public float wanderInterval = 3f;
    public float wanderSpeed = 2f;
    /// <summary>
    /// Counts up toward wanderInterval; Start seeds it between 0 and half the interval so the first
    /// repick time varies.
    /// </summary>
    float wanderTimer = 0f;

    [Header("Detection (line of sight)")]
    public float detectRange = 14f;                // max can-see distance
    public float fieldOfView = 90f;                // monster's forward cone (degrees)
    public float monsterEyeHeight = 1.8f;          // origin offset
    public float playerEyeHeight = 1f;             // target offset
    public LayerMask raycastMask = ~0;             // what can block sight (walls, props)

    [Header("Hearing")]
    public float hearVelocity = 3.5f;              // m/s -> "heard"
    public float hearRange = 12f;

    [Header("Confirmation")]
    public float seeConfirmTime = 0.6f;            // must see continuously
    public float hearConfirmTime = 1.0f;           // must sense velocity continuously
    public float startChaseDelay = 0.5f;           // brief freeze before moving

    [Header("Watch")]
    public float watchTime = 1.2f;
    public float lookSpeed = 8f;
    [Range(0f, 1f)] public float watchToFleeChance = 0.5f; // 50% flee, 50% chase

    [Header("Chase / Flee")]
    public float chaseSpeed = 6f;
    public float fleeSpeed = 8f;
    /// <summary>
    /// Seconds of unbroken lost sight during a chase before the monster gives up and flees.
    /// </summary>
    public float loseSightTime = 2.5f;
    /// <summary>
    /// Bounds of the random pre-chase freeze checked in UpdateChase.
    /// </summary>
    public float minChaseDelay = 0.1f;
    public float maxChaseDelay = 1.0f;
    /// <summary>
    /// Time since the current state was entered; reset by each state-entry method and by
    /// DecideChaseOrFlee.
    /// </summary>
    float stateTimer = 0f;
    float loseSightTimer = 0f;
    /// <summary>
    /// Countdown to the next chase growl, redrawn between 5 and 10 seconds after each growl.
    /// </summary>
    float growlTimer = 0f;

    [Header("Flee Settings")]
    public float initialFleeStep = 12f;
    public int fleeSteps = 3;
    public float angleSpread = 30f;
    public int anglesPerStep = 3;
    public float sampleMaxDistance = 4f;
    public int fallbackRandomAttempts = 10;
    public float fallbackRadius = 25f;

    [Header("Audio")]
    public AudioSource sfxSource;         // one-shots (watch/flee/growls)
    public AudioSource loopSource;        // stalking loop
    public AudioSource footstepsSource;   // footsteps
    public AudioClip stalkLoop;
    public AudioClip watchClip;
    public AudioClip fleeClip;
    public AudioClip[] chaseGrowls;
    public AudioClip[] footstepClips;
    public float footstepVolumeWander = 0.3f;
    public float footstepVolumeChase = 0.75f;
    /// <summary>
    /// Metres the monster travels between footstep sounds.
    /// </summary>
    public float stepDistance = 2f;

    /// <summary>
    /// Where the last footstep played, or the latest position while idle; stepDistance is measured
    /// from here.
    /// </summary>
    Vector3 lastStepPos;

    // Confirmation timers
    float seeConfirmTimer = 0f;
    float hearConfirmTimer = 0f;

    [Header("Haunting")]
    public float hauntMinDelay = 15f;
    public float hauntMaxDelay = 30f;
    /// <summary>
    /// When it reaches zero during Wander, it is redrawn between hauntMinDelay and hauntMaxDelay
    /// and a haunt is attempted.
    /// </summary>
    float hauntTimer = 0f;

    void Start()
    {
        // Falls back to a NavMeshAgent on the same object when none is assigned.
        if (agent == null) agent = GetComponent<NavMeshAgent>();
        currentState = State.Wander;
        wanderTimer = Random.Range(0f, wanderInterval * 0.5f);
        hauntTimer = Random.Range(hauntMinDelay, hauntMaxDelay);
        if (footstepsSource != null) footstepsSource.volume = footstepVolumeWander;

        PlayLoop(stalkLoop);

    }

    void Update()
    {
        stateTimer += Time.deltaTime;
        hauntTimer -= Time.deltaTime;

        switch (currentState)
        {
            case State.Wander: UpdateWander(); break;
            case State.Watch:  UpdateWatch();  break;
            case State.Chase:  UpdateChase();  break;
            case State.Flee:   UpdateFlee();   break;
        }

        // Footsteps are handled every frame in every state and depend only on the agent's motion.
        HandleFootsteps();
    }

    void UpdateWander()
    {
        agent.speed = wanderSpeed;

        wanderTimer += Time.deltaTime;
        // A new wander target is also picked as soon as the agent has no path (and none is being
        // computed) or is within 0.5 m of the old one, so it never stands idle for the rest of an
        // interval.
        if (wanderTimer >= wanderInterval || (!agent.hasPath && !agent.pathPending) || agent.remainingDistance < 0.5f)
        {
            wanderTimer = 0f;
            Vector3 p = RandomNavSphere(transform.position, wanderRadius, NavMesh.AllAreas);
            agent.isStopped = false;
            agent.SetDestination(p);
        }

        // Detection takes priority over haunting; StartWatch clears any destination set just
        // above.
        if (CanHearPlayer() || IsPlayerInLineOfSight())
        {
            StartWatch();
            return;
        }

        // Reached only when the player was not detected this frame.
        if (hauntTimer <= 0f)
        {
            hauntTimer = Random.Range(hauntMinDelay, hauntMaxDelay);
            TryHauntPlayer();
        }
    }

    void EnterWander()
    {
        currentState = State.Wander;
        stateTimer = 0f;
        agent.isStopped = false;

        PlayLoop(stalkLoop);
        if (footstepsSource != null) footstepsSource.volume = footstepVolumeWander;
    }

    void StartWatch()
    {
        currentState = State.Watch;
        stateTimer = 0f;

        // Freeze in place
        agent.isStopped = true;
        // Clearing the path means that resuming the agent later does not continue toward the old
        // wander point.
        agent.ResetPath();

        PlayOneShot(watchClip);
        // The stalking loop stays silent through watch, chase and flee; only EnterWander restarts
        // it.
        StopLoop();

        // Confirmation starts again from zero at every watch.
        seeConfirmTimer = 0f;
        hearConfirmTimer = 0f;
    }

    /// <summary>
    /// Each sense must hold without a break, because one frame without it resets its timer. With
    /// the defaults, 0.6 s of continuous sight or 1.0 s of continuous fast movement within the 1.2
    /// s watch window triggers a decision.
    /// </summary>
    void UpdateWatch()
    {
        // Confirm clues
        if (IsPlayerInLineOfSight()) seeConfirmTimer += Time.deltaTime;
        else seeConfirmTimer = 0f;

        if (CanHearPlayer()) hearConfirmTimer += Time.deltaTime;
        else hearConfirmTimer = 0f;

        if (seeConfirmTimer >= seeConfirmTime || hearConfirmTimer >= hearConfirmTime)
        {
            DecideChaseOrFlee();
            
        }

        // A decision has just reset stateTimer to zero, so this does not also fire in the same
        // frame; with nothing confirmed within watchTime, the monster goes back to wandering.
        if (stateTimer >= watchTime)
        {
            EnterWander();
            return;
        }
    }

    void DecideChaseOrFlee()
    {
        stateTimer = 0f;
        // With watchToFleeChance 0.5, a Random.value of 0.3 leads to fleeing and 0.7 to chasing.
        bool shouldFlee = Random.value < watchToFleeChance;

        //increase footstep volume when chasing or fleeing
        if (footstepsSource != null) footstepsSource.volume = footstepVolumeChase;

        if (shouldFlee) StartFlee();
        else StartChase();
    }

    void StartChase()
    {
        currentState = State.Chase;
        loseSightTimer = 0f;
        // The agent stays stopped until the initial delay in UpdateChase has passed.
        agent.isStopped = true; 
        stateTimer = 0f;

        // An empty growl array skips the growl and leaves growlTimer unchanged.
        if (chaseGrowls.Length > 0)
        {
            PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            growlTimer = Random.Range(5f, 10f);
        }
    }

    void UpdateChase()
    {
        // A new delay is drawn each frame, so the freeze ends on the first frame whose draw is not
        // above stateTimer, and always once stateTimer reaches maxChaseDelay.
        float delay = Random.Range(minChaseDelay, maxChaseDelay);
        if (stateTimer < delay)
        {
            if (player != null)
            {
                // Flattening the target to the monster's own height keeps the turn about the
                // vertical axis; the 0.0001 check skips turning when the player is straight above
                // or below.
                Vector3 dir = (new Vector3(player.position.x, transform.position.y, player.position.z) - transform.position);
                if (dir.sqrMagnitude > 0.0001f)
                {
                    Quaternion targetRot = Quaternion.LookRotation(dir.normalized);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * lookSpeed);
                }
            }
            return;
        }

        agent.isStopped = false;
        agent.speed = chaseSpeed;
        // The destination is refreshed every frame to follow the moving player.
        if (player != null) agent.SetDestination(player.position);

        if (IsPlayerInLineOfSight()) loseSightTimer = 0f;
        else
        {
            loseSightTimer += Time.deltaTime;
            // If StartFlee finds no flee point, the monster wanders instead.
            if (loseSightTimer >= loseSightTime) StartFlee();
        }

        growlTimer -= Time.deltaTime;
        if (growlTimer <= 0f && chaseGrowls.Length > 0)
        {
            PlayOneShot(chaseGrowls[Random.Range(0, chaseGrowls.Length)]);
            growlTimer = Random.Range(5f, 10f);
        }
    }

    void StartFlee()
    {
        // Fleeing starts only when a reachable point exists; otherwise EnterWander resets
        // stateTimer and restarts the loop.
        if (FindValidFleePoint(out Vector3 fleePoint))
        {
            currentState = State.Flee;
            agent.isStopped = false;
            agent.speed = fleeSpeed;
            agent.SetDestination(fleePoint);

            PlayOneShot(fleeClip);
            StopLoop();
        }
        else EnterWander();
    }

    void UpdateFlee()
    {
        // pathPending is checked first because remainingDistance may not yet reflect the new
        // destination; arriving within stoppingDistance plus 0.1 m ends the flee.
        if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance + 0.1f)
            EnterWander();
    }

    // ----- Vision & Hearing -----
    bool IsPlayerInLineOfSight()
    {
        if (player == null) return false;
        Vector3 eye = transform.position + Vector3.up * monsterEyeHeight;
        Vector3 target = player.position + Vector3.up * playerEyeHeight;
        Vector3 toTarget = target - eye;
        float dist = toTarget.magnitude;
        // With the defaults the player must be within 14 m and within 45° of forward, half of the
        // 90° field of view.
        if (dist > detectRange) return false;

        float half = fieldOfView * 0.5f;
        if (Vector3.Angle(transform.forward, toTarget) > half) return false;

        toTarget /= dist; // normalize

        // The ray stops at the first collider on raycastMask, so sight counts only if that
        // collider is the player or a child of it; anything in between blocks sight.
        if (Physics.Raycast(eye, toTarget, out RaycastHit hit, dist, raycastMask))
        {
            Transform t = hit.transform;
            return t == player || t.IsChildOf(player);
        }
        return false;
    }

    bool CanHearPlayer()
    {
        if (player == null) return false;
        if (Vector3.Distance(transform.position, player.position) > hearRange) return false;

        Vector3 vel = Vector3.zero;
        // Rigidbody velocity is preferred, and a CharacterController is read only when there is no
        // Rigidbody; with neither, speed stays zero and the player is never heard.
        var rb = player.GetComponent<Rigidbody>();
        if (rb != null) vel = rb.linearVelocity;
        else
        {
            var cc = player.GetComponent<CharacterController>();
            if (cc != null) vel = cc.velocity;
        }
        return vel.magnitude > hearVelocity;
    }

    // ----- Flee point + Haunt -----
    bool FindValidFleePoint(out Vector3 result)
    {
        result = Vector3.zero;

        // Horizontal direction from player to monster; when the two are within 0.1 m horizontally,
        // the monster's forward is used instead.
        Vector3 away = (transform.position - player.position);
        away.y = 0f;
        if (away.sqrMagnitude < 0.01f) away = transform.forward;
        away.Normalize();

        NavMeshPath path = new NavMeshPath();

        for (int s = 1; s <= fleeSteps; s++)
        {
            float step = initialFleeStep * s;

            for (int i = 0; i < anglesPerStep; i++)
            {
                // t runs evenly from 0 to 1, so 3 angles with a 30° spread give -30°, 0° and +30°;
                // a single angle gives t = 0, which is -angleSpread.
                float t = (anglesPerStep == 1) ? 0f : (float)i / (anglesPerStep - 1);
                float spreadAmount = Mathf.Lerp(-angleSpread, angleSpread, t);

                Quaternion spread = Quaternion.Euler(0f, spreadAmount, 0f);
                Vector3 dir = spread * away;

                // Each candidate is snapped to the navmesh within sampleMaxDistance and taken only
                // if a complete path reaches it, so nearer rings and earlier headings win.
                if (NavMesh.SamplePosition(transform.position + dir * step, out NavMeshHit smp, sampleMaxDistance, NavMesh.AllAreas))
                {
                    Vector3 candidate = smp.position;
                    if (NavMesh.CalculatePath(transform.position, candidate, NavMesh.AllAreas, path) &&
                        path.status == NavMeshPathStatus.PathComplete &&
                        path.corners.Length > 0)
                    {
                        result = candidate;
                        return true;
                    }
                }
            }
        }

        // The fallback ignores direction: any complete path to a random point within
        // fallbackRadius is accepted.
        for (int n = 0; n < fallbackRandomAttempts; n++)
        {
            Vector3 pick = RandomNavSphere(transform.position, fallbackRadius, NavMesh.AllAreas);
            if (NavMesh.CalculatePath(transform.position, pick, NavMesh.AllAreas, path) &&
                path.status == NavMeshPathStatus.PathComplete &&
                path.corners.Length > 0)
            {
                result = pick;
                return true;
            }
        }

        return false;
    }

    void TryHauntPlayer()
    {
        // The target is 5 m behind where the player faces, snapped within 2 m; with no navmesh
        // there, nothing happens until the next haunt.
        if (NavMesh.SamplePosition(player.position - player.forward * 5f, out NavMeshHit hit, 2f, NavMesh.AllAreas))
        {
            // Warp moves the agent without pathing, and the flee that follows starts from the new
            // spot.
            agent.Warp(hit.position);
            StartFlee();
        }
    }

    // ----- Footsteps -----
    void HandleFootsteps()
    {
        if (footstepClips == null || footstepClips.Length == 0 || footstepsSource == null)
            return;

        // Faster than 0.05 m/s with a path counts as moving; otherwise the anchor follows the
        // monster, so the first step sounds only after a full stepDistance of travel.
        if (agent.velocity.magnitude > 0.05f && agent.hasPath)
        {
            if (Vector3.Distance(transform.position, lastStepPos) >= stepDistance)
            {
                AudioClip clip = footstepClips[Random.Range(0, footstepClips.Length)];
                footstepsSource.PlayOneShot(clip);
                lastStepPos = transform.position;
            }
        }
        else
        {
            lastStepPos = transform.position;
        }
    }

    // ----- Utility funcs -----
    public static Vector3 RandomNavSphere(Vector3 origin, float dist, int areaMask)
    {
        // Samples a random point inside a sphere of radius dist and snaps it within dist; on
        // failure it returns origin, so callers can receive the monster's own position.
        if (NavMesh.SamplePosition(Random.insideUnitSphere * dist + origin, out NavMeshHit nm, dist, areaMask))
            return nm.position;
        return origin;
    }

    void PlayOneShot(AudioClip clip)
    {
        if (sfxSource != null && clip != null) sfxSource.PlayOneShot(clip);
    }

    void PlayLoop(AudioClip clip)
    {
        if (loopSource == null) return;

        // A null clip stops and clears the loop source.
        if (clip == null)
        {
            if (loopSource.isPlaying) loopSource.Stop();
            loopSource.clip = null;
            loopSource.loop = false;
            return;
        }

        // The same clip that is already playing is left running, so the loop does not restart from
        // the beginning.
        if (loopSource.clip == clip && loopSource.isPlaying) return;

        loopSource.clip = clip;
        loopSource.loop = true;
        loopSource.Play();
    }

    void StopLoop()
    {
        if (loopSource == null) return;
        loopSource.Stop();
        loopSource.clip = null;
    }

    void OnDrawGizmosSelected()
    {
        if (player == null) return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectRange);

        // Visualize LoS ray
        Vector3 eye = transform.position + Vector3.up * monsterEyeHeight;
        Vector3 target = player.position + Vector3.up * playerEyeHeight;
        Vector3 dir = (target - eye);
        float dist = dir.magnitude;
        // The Max guards against dividing by zero when both eye points coincide.
        dir /= Mathf.Max(dist, 0.0001f);

        bool clear = false;
        if (Physics.Raycast(eye, dir, out var hit, dist, raycastMask))
        {
            Transform t = hit.transform;
            clear = (t == player || t.IsChildOf(player));
        }
        Gizmos.color = clear ? Color.green : Color.red;
        // This colour uses only the raycast, not the range and view cone that
        // IsPlayerInLineOfSight also checks; the line is just capped at detectRange.
        Gizmos.DrawLine(eye, eye + dir * Mathf.Min(dist, detectRange));
    }
}
