/*
 * Builds the level in code: Build creates each object with Obj or Box, adds components and fills
 * their public fields so that scripts reach one another, as a saved scene would. Creation order
 * matters where later parts use earlier ones: the player's camera and movement feed the gun,
 * ladder and game controller, and the room's monster is handed to the neons and to ChaseLights,
 * whose light list is filled only once the fuse neon exists. The private helpers build recurring
 * bundles such as grabbable bodies, kinematic props, scare effects, neons and monsters. Ladder and
 * ChaseLights are small behaviours that poll every step or frame.
 */
using System.Linq;
using MimicSpace;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The game's scene, built in code from the scripts in src/ as a Unity scene would hold them. The player
/// starts at the origin facing +z (yaw 0); each part of the game has its place in one direction (see the README's map).
/// </summary>
public static class GameScene
{
    /// <summary>
    /// CommandRunner registers Build under this name and then loads it.
    /// </summary>
    public const string Name = "Level";
    /// <summary>
    /// The floor's layer; the player's ground mask 1 &lt;&lt; 6 is 64, a mask holding only this
    /// layer.
    /// </summary>
    public const int GroundLayer = 6;
    /// <summary>
    /// Grabbable puts every body it builds on this layer.
    /// </summary>
    public const int GrabLayer = 10;

    public static void Build()
    {
        // ----- Floor, walls and the NavMesh's walkable areas -----
        Box("Floor", new Vector3(0, -0.5f, -20), new Vector3(40, 1, 90)).layer = GroundLayer;
        // The floor is 40 by 90 m centred at z -20, so it spans x -20 to 20 and z -65 to 25 with
        // its top at y 0; each 1 m thick wall sits just outside one edge, the north one covering z
        // 25 to 26.
        Box("Wall North", new Vector3(0, 2, 25.5f), new Vector3(42, 4, 1));
        Box("Wall South", new Vector3(0, 2, -65.5f), new Vector3(42, 4, 1));
        Box("Wall East", new Vector3(20.5f, 2, -20), new Vector3(1, 4, 90));
        Box("Wall West", new Vector3(-20.5f, 2, -20), new Vector3(1, 4, 90));
        // Top face at y 0, spanning x -15 to 15 and z -62 to -30, so the monster placed at z -48
        // stands on it.
        Engine.AddWalkableArea(new Vector3(0, -0.5f, -46), new Vector3(30, 1, 32)); // the monster's room, south
        // Spans x -18 to -8 and z -18 to -8, holding the spawn point at (-13, 0, -13); it does not
        // touch the room's area.
        Engine.AddWalkableArea(new Vector3(-13, -0.5f, -13), new Vector3(10, 1, 10)); // where the second monster spawns

        // ----- Player -----
        GameObject player = Box("Player", new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        // Ladder tests this tag in its trigger callbacks.
        player.tag = "Player";
        var body = player.AddComponent<Rigidbody>();
        body.mass = 3f;
        // Obj sets the world position after parenting, so the camera sits at world y 1.75, 0.75 m
        // above the body's centre at y 1; the effect sources placed at y 1.75 match that height.
        GameObject orientation = Obj("Orientation", Vector3.zero, player.transform);
        GameObject cameraObject = Obj("Main Camera", new Vector3(0, 1.75f, 0), player.transform);
        // Camera.main returns the first running camera with this tag.
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.AddComponent<Camera>();

        var movement = player.AddComponent<PlayerMovement>();
        // Only the floor's layer counts as ground for movement.
        movement.layerMask = 1 << GroundLayer;
        movement.playerCam = cameraObject;
        movement.orientation = orientation.transform;
        // The stand-in has no friction: at this drag the walking force settles at walkSpeed.
        movement.groundDrag = 10f;

        var footsteps = player.AddComponent<FootstepSoundPlayer>();
        footsteps.audioSource = player.AddComponent<AudioSource>();
        // Two clips named step_1 and step_2, 0.3 s each.
        footsteps.footstepSounds = Clips("step", 2, 0.3f);
        // The player's origin is the body's centre, 1 m above its feet.
        footsteps.groundCheckDistance = 1.1f;

        var gun = player.AddComponent<GravityGun>();
        gun.cam = camera;
        // The crosshair text has no parent; Status finds it by the name Crosshair.
        gun.Crosshair = Obj("Crosshair", Vector3.zero).AddComponent<TMP_Text>();

        // ----- Screen effects -----
        VolumeProfile profile = Obj("Global Volume", Vector3.zero).AddComponent<Volume>().profile;
        profile.Add<ChromaticAberration>();
        profile.Add<MotionBlur>();
        Obj("ScreenEffects", Vector3.zero).AddComponent<ScreenEffectManager>().playerCam = cameraObject;
        // A glitch effect 6 m behind the start at camera height, set to play on awake.
        Effect<ChromaticAberrationSource>("Glitch", new Vector3(0, 1.75f, -6)).playOnAwake = true;

        // ----- The monster's room, south -----
        ShadowMonsterAI monster = Monster<ShadowMonsterAI>("ShadowMonster", new Vector3(0, 0, -48), player.transform);
        // The room's two neons, one at z -38 toward its north side and one near the monster; both
        // get the monster's transform.
        NeonLightFlicker[] lights =
        {
            Neon("Neon 1", new Vector3(0, 3.5f, -38), null, monster.transform),
            Neon("Neon 2", new Vector3(6, 3.5f, -50), null, monster.transform),
        };
        // Its lights are assigned near the end of Build, once the fuse neon exists.
        var chaseLights = Obj("ChaseLights", Vector3.zero).AddComponent<ChaseLights>();
        chaseLights.monster = monster;
        GameObject rig = Obj("Crawler", new Vector3(-8, 0.3f, 4));
        // Grabbable adds the Rigidbody that MimicRBLink picks up with GetComponent just below, so
        // it has to come first.
        Grabbable(rig, 0.6f);
        var rbLink = rig.AddComponent<MimicRBLink>();
        rbLink.mimic = rig.AddComponent<Mimic>();
        rbLink.rb = rig.GetComponent<Rigidbody>();

        // ----- Game controller and menu -----
        var game = Obj("GameController", Vector3.zero).AddComponent<GameController>();
        game.playerMovement = movement;
        game.audioSource = game.gameObject.AddComponent<AudioSource>();
        // The clips are 1, 2 and 2 s long and all play from the source on the controller itself.
        game.collectClip = new AudioClip("collect", 1f);
        game.deathClip = new AudioClip("death", 2f);
        game.winClip = new AudioClip("win", 2f);
        // Counter, Menu and MenuText are the names Status reads.
        game.collectibleText = Obj("Counter", Vector3.zero).AddComponent<TMP_Text>();
        game.menuScreen = Obj("Menu", Vector3.zero);
        // MenuText is a child of Menu, so deactivating Menu next also leaves it inactive in the
        // hierarchy.
        game.menuText = Obj("MenuText", Vector3.zero, game.menuScreen.transform).AddComponent<TMP_Text>();
        game.menuScreen.SetActive(false);
        game.monster = monster.gameObject;

        // ----- Collectibles, east -----
        game.collectiblesNbr = 2;
        // Collectible i goes 5·i m east at y 1: with two, at x 5 and x 10, as 1 m trigger cubes.
        for (int i = 1; i <= game.collectiblesNbr; i++)
            Box("Collectible " + i, new Vector3(5 * i, 1, 0), Vector3.one, true).AddComponent<Collectible>();

        // ----- Intro cinematic, from the start -----
        var intro = Obj("IntroCinematic", Vector3.zero).AddComponent<IntroCinematic>();
        // The light starts inactive.
        intro.lightSource = Obj("IntroLight", new Vector3(0, 4, 0));
        intro.lightSource.AddComponent<Light>();
        intro.lightSource.SetActive(false);
        // The switch sound is a 1 s clip named light_on on its own object 4 m up.
        intro.lightAudioSource = Source(Obj("IntroLightSwitch", new Vector3(0, 4, 0)), "light_on", 1f);
        intro.cameraShakeSource = Effect<CameraShakeSource>("IntroShake", new Vector3(0, 1.75f, 0));
        intro.motionBlurSource = Effect<MotionBlurSource>("IntroBlur", new Vector3(0, 1.75f, 0));
        intro.voiceClips = Clips("intro_voice", 2, 3f);
        // The intro lift is a 3 by 3 m slab at x 15, z 5; its target is 3.9 m above its start.
        intro.elevator = Box("IntroLift", new Vector3(15, 0.1f, 5), new Vector3(3, 0.2f, 3));
        intro.targetPosition = new Vector3(15, 4, 5);
        // The voice source gets no clip; voiceClips holds intro_voice_1 and intro_voice_2, 3 s
        // each.
        intro.voiceSource = Source(intro.gameObject);
        intro.goodLuckSource = Source(Obj("Radio", new Vector3(1, 1, 1)), "good_luck", 2f);
        intro.elevatorSource = Source(intro.elevator, "lift_hum", 8f);

        // ----- Lift cinematic, north-east -----
        var liftScene = Box("LiftTrigger", new Vector3(4.24f, 1.5f, 4.24f), new Vector3(2, 3, 2), true).AddComponent<AutoDoorCinematic>();
        // The trigger at (4.24, 1.5, 4.24) lies 6 m out at yaw 45 and spans y 0 to 3; the other
        // two scare triggers sit 6 m out at yaw 135 and 225.
        liftScene.voiceClips = Clips("lift_voice", 1, 2f);
        // Its target is 3.9 m above the slab's start.
        liftScene.elevator = Box("Lift", new Vector3(8, 0.1f, 8), new Vector3(3, 0.2f, 3));
        liftScene.targetPosition = new Vector3(8, 4, 8);
        liftScene.voiceSource = Source(liftScene.gameObject);
        liftScene.elevatorSource = Source(liftScene.elevator, "lift_hum", 8f);

        // ----- Falling prop, south-east -----
        var fallingScare = Box("PropScareTrigger", new Vector3(4.24f, 1.5f, -4.24f), new Vector3(2, 3, 2), true).AddComponent<FallingPropJumpscare>();
        // The sting plays from the trigger; the prop's own source was added by Prop and is the
        // only AudioSource on it, so GetComponent finds it.
        fallingScare.scareAudioSource = Source(fallingScare.gameObject, "scare_sting", 2f);
        fallingScare.propRB = Prop("FallingLamp", new Vector3(6, 4, -6));
        fallingScare.objectAudioSource = fallingScare.propRB.GetComponent<AudioSource>();
        (fallingScare.impactShakeSource, fallingScare.loopShakeSource, fallingScare.loopBlurSource) = ScareEffects("Lamp", fallingScare.transform.position, fallingScare.propRB.position);

        // ----- Monster spawn, south-west -----
        var spawnScare = Box("SpawnScareTrigger", new Vector3(-4.24f, 1.5f, -4.24f), new Vector3(2, 3, 2), true).AddComponent<MonsterSpawnTrigger>();
        spawnScare.scareAudioSource = Source(spawnScare.gameObject, "scare_sting", 2f);
        // Mirrors the lamp at x -6, 4 m up.
        spawnScare.propRB = Prop("FallingShelf", new Vector3(-6, 4, -6));
        spawnScare.objectAudioSource = spawnScare.propRB.GetComponent<AudioSource>();
        (spawnScare.impactShakeSource, spawnScare.loopShakeSource, spawnScare.loopBlurSource) = ScareEffects("Shelf", spawnScare.transform.position, spawnScare.propRB.position);
        // This point lies on the second walkable area.
        spawnScare.monsterSpawnPosition = Obj("MonsterSpawnPoint", new Vector3(-13, 0, -13)).transform;
        // Built at the origin with ShadowMonsterAICopy, which Monster wires through the same
        // member names, then passed to Engine.MakePrefab; its kill zone is its child.
        spawnScare.monster = Monster<ShadowMonsterAICopy>("ListeningMonster", Vector3.zero, player.transform).gameObject;
        Engine.MakePrefab(spawnScare.monster);

        // ----- Mimic, on the way south -----
        var mimicScare = Box("MimicTrigger", new Vector3(0, 1.5f, -12), new Vector3(6, 3, 1), true).AddComponent<MimicJumpscare>();
        // The rig starts 7 m west of the path at z -16 and its target is 7 m east, 14 m away; the
        // model is the rig's child and starts inactive. The trigger spans x -3 to 3 at z -12,
        // across the way south.
        mimicScare.movingGO = Obj("MimicRig", new Vector3(-7, 0, -16));
        mimicScare.mimicModel = Obj("MimicModel", new Vector3(-7, 0, -16), mimicScare.movingGO.transform);
        mimicScare.mimicModel.AddComponent<Mimic>();
        mimicScare.mimicModel.SetActive(false);
        mimicScare.targetPosition = Obj("MimicTarget", new Vector3(7, 0, -16));
        // The scuttle plays from the moving rig, the scream from the trigger.
        mimicScare.objectAudioSource = Source(mimicScare.movingGO, "mimic_scuttle", 3f);
        mimicScare.screamAudioSource = Source(mimicScare.gameObject, "mimic_scream", 2f);

        // ----- Gravity-gun props, north -----
        Grabbable(Obj("Crate", new Vector3(0, 0.3f, 4)), 0.6f);
        // The vase stands on the floor: 1.2 m tall, centred at y 0.6.
        GameObject vase = Box("Vase", new Vector3(0, 0.6f, 10), new Vector3(0.8f, 1.2f, 0.8f));
        // The broken version is assembled at the origin; the loop runs for i = -1 and 1, placing
        // two shards at x -0.2 and 0.2 as its children before MakePrefab.
        GameObject broken = Obj("VaseBroken", Vector3.zero);
        var brokenProp = broken.AddComponent<BrokenProp>();
        brokenProp.breakSound = Source(broken, "vase_shatter", 1f);
        for (int i = -1; i <= 1; i += 2)
            Box("Shard", new Vector3(0.2f * i, 0.2f, 0), new Vector3(0.3f, 0.3f, 0.3f), false, broken.transform).AddComponent<Rigidbody>();
        Engine.MakePrefab(broken);
        vase.AddComponent<BreakableProp>().brokenVersion = broken;

        // ----- Fuse and door, west -----
        Grabbable(Obj("Fuse", new Vector3(-4, 0.2f, 0)), 0.4f).AddComponent<Fuse>();
        // Only the spare fuse sets fuseID here.
        Grabbable(Obj("SpareFuse", new Vector3(-4, 0.2f, 2)), 0.4f).AddComponent<Fuse>().fuseID = "SpareFuse";
        // The trigger box is at x -10; the door 3 m further west is 4 m wide along z and 3 m tall
        // from the floor.
        var fuseBox = Box("FuseBox", new Vector3(-10, 1, 0), new Vector3(1.5f, 2, 2), true).AddComponent<FuseBox>();
        fuseBox.door = Box("Door", new Vector3(-13, 1.5f, 0), new Vector3(0.5f, 3, 4));
        // The plugged fuse is a child of the box and starts inactive.
        fuseBox.pluggedFuse = Obj("PluggedFuse", new Vector3(-10, 1, 0), fuseBox.transform);
        fuseBox.pluggedFuse.SetActive(false);

        // ----- Fuse2 and the lights, north-west -----
        Grabbable(Obj("Fuse2", new Vector3(-2.83f, 0.2f, 2.83f)), 0.4f).AddComponent<Fuse2>();
        // 9 m out at yaw 315, on the same line as Fuse2, which lies 4 m out.
        var fuseBox2 = Box("FuseBox2", new Vector3(-6.36f, 0.75f, 6.36f), new Vector3(2, 1.5f, 2), true).AddComponent<FuseBox2>();
        // The insert point is the box's child, at its centre.
        fuseBox2.insertPoint = Obj("InsertPoint", new Vector3(-6.36f, 0.75f, 6.36f), fuseBox2.transform).transform;
        fuseBox2.lightsContainer = Obj("FuseLights", new Vector3(-6.36f, 3, 6.36f));
        // This neon hangs under lightsContainer, while EmergencyLight hangs under
        // reverseContainer.
        NeonLightFlicker fuseNeon = Neon("FuseNeon", new Vector3(-6.36f, 3, 6.36f), fuseBox2.lightsContainer.transform, monster.transform);
        fuseBox2.reverseContainer = Obj("EmergencyLights", new Vector3(-6.36f, 3, 7));
        Obj("EmergencyLight", new Vector3(-6.36f, 3, 7), fuseBox2.reverseContainer.transform).AddComponent<Light>();
        // Three lights in all: Neon 1, Neon 2 and the fuse neon.
        chaseLights.lights = lights.Append(fuseNeon).ToArray();

        // ----- Ladder, yaw 160 -----
        Box("Ladder", new Vector3(1.37f, 3, -3.76f), new Vector3(1.5f, 6, 0.6f), true).AddComponent<Ladder>().player = movement;
        // A solid wall 0.6 m further south, behind the ladder trigger at (1.37, -3.76), which lies
        // 4 m out at yaw 160.
        Box("Ladder Wall", new Vector3(1.37f, 3, -4.36f), new Vector3(1.5f, 6, 0.6f));

        // ----- Distant creepy sounds -----
        Obj("CreepySounds", Vector3.zero).AddComponent<RandomCreepySoundManager>().creepySounds = Clips("whisper", 2, 4f);
    }

    // ----- Helpers -----

    static GameObject Obj(string name, Vector3 position, Transform parent = null)
    {
        // Parenting comes before the position, and the position set is the world one, so children
        // land exactly where given, not offset by their parent.
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Box adds only a BoxCollider of the given size; the trigger flag chooses between a trigger
    /// and a solid box.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = false, Transform parent = null)
    {
        GameObject go = Obj(name, position, parent);
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    /// <summary>
    /// Clips("step", 2, 0.3f) gives step_1 and step_2, each 0.3 s long.
    /// </summary>
    static AudioClip[] Clips(string name, int count, float length) =>
        Enumerable.Range(1, count).Select(i => new AudioClip(name + "_" + i, length)).ToArray();

    /// <summary>
    /// With no clip name the source is left without a clip.
    /// </summary>
    static AudioSource Source(GameObject go, string clip = null, float length = 1f)
    {
        var source = go.AddComponent<AudioSource>();
        if (clip != null) source.clip = new AudioClip(clip, length);
        return source;
    }

    static T Effect<T>(string name, Vector3 position) where T : ScreenEffectSource, new() => Obj(name, position).AddComponent<T>();

    /// <summary>A body on layer 10 that the gravity gun can grab, with collision sounds.</summary>
    static GameObject Grabbable(GameObject go, float size)
    {
        // The collision clips take the lower-cased object name, for example crate_hit_1 and
        // crate_hit_2.
        go.layer = GrabLayer;
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, size);
        go.AddComponent<Rigidbody>();
        go.AddComponent<CollisionSound>().collisionSounds = Clips(go.name.ToLowerInvariant() + "_hit", 2, 0.5f);
        return go;
    }

    /// <summary>A prop held up kinematically until a scare drops it.</summary>
    static Rigidbody Prop(string name, Vector3 position)
    {
        // A 0.6 m solid cube with one source holding, for example, fallinglamp_crash, and a
        // kinematic body.
        GameObject go = Box(name, position, new Vector3(0.6f, 0.6f, 0.6f));
        Source(go, name.ToLowerInvariant() + "_crash", 2f);
        var rb = go.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        return rb;
    }

    /// <summary>
    /// An impact shake at the prop that ramps down, a lighter looping shake and a looping blur at the trigger.
    /// </summary>
    static (ScreenEffectSource, ScreenEffectSource, ScreenEffectSource) ScareEffects(string name, Vector3 position, Vector3 prop)
    {
        // The impact shake sits at the prop, the loop shake and the blur at the trigger; their
        // names start with the given prefix, as in LampImpactShake.
        var impact = Effect<CameraShakeSource>(name + "ImpactShake", prop);
        impact.rampDown = true;
        var loop = Effect<CameraShakeSource>(name + "LoopShake", position);
        loop.magnitude = 0.2f;
        var blur = Effect<MotionBlurSource>(name + "Blur", position);
        blur.magnitude = 0.5f;
        return (impact, loop, blur);
    }

    static NeonLightFlicker Neon(string name, Vector3 position, Transform parent, Transform monster)
    {
        GameObject go = Obj(name, position, parent);
        // The buzz source gets neon_buzz as its clip, while the flicker source gets none and
        // flickerClips holds neon_flicker_1 and neon_flicker_2.
        go.AddComponent<Light>().intensity = 2f;
        var neon = go.AddComponent<NeonLightFlicker>();
        neon.buzzSource = Source(go, "neon_buzz", 2f);
        neon.flickerSource = go.AddComponent<AudioSource>();
        neon.flickerClips = Clips("neon_flicker", 2, 0.3f);
        neon.monster = monster;
        return neon;
    }

    /// <summary>A shadow monster: agent, sound sources and clips, mimic legs and a kill trigger.</summary>
    static T Monster<T>(string name, Vector3 position, Transform player) where T : MonoBehaviour, new()
    {
        GameObject go = Obj(name, position);
        T ai = go.AddComponent<T>();
        // dynamic lets one helper wire both monster types, which share no declared fields; each
        // must have public members with these names and types, or Build fails at run time.
        dynamic wiring = ai;
        wiring.player = player;
        wiring.agent = go.AddComponent<NavMeshAgent>();
        wiring.sfxSource = go.AddComponent<AudioSource>();
        wiring.loopSource = go.AddComponent<AudioSource>();
        wiring.footstepsSource = go.AddComponent<AudioSource>();
        wiring.stalkLoop = new AudioClip("stalk_loop", 6f);
        wiring.watchClip = new AudioClip("monster_notice", 1.5f);
        wiring.fleeClip = new AudioClip("monster_flee", 1.5f);
        wiring.chaseGrowls = Clips("growl", 2, 2f);
        wiring.footstepClips = Clips("monster_step", 2, 0.4f);
        // The agent for MimicLink is the one added above.
        var link = go.AddComponent<MimicLink>();
        link.mimic = go.AddComponent<Mimic>();
        link.navMeshAgent = go.GetComponent<NavMeshAgent>();
        // The kill zone is a child trigger 1 m above the monster's origin, 1.2 by 2 by 1.2 m.
        Box("KillZone", position + new Vector3(0, 1, 0), new Vector3(1.2f, 2, 1.2f), true, go.transform).AddComponent<PlayerDeath>();
        return ai;
    }
}

/// <summary>
/// Scene wiring for the ladder, the part a Unity scene would hold: the player climbs while inside the
/// trigger and walks again once out of it.
/// </summary>
public class Ladder : MonoBehaviour
{
    public PlayerMovement player;
    /// <summary>
    /// Set by the trigger callbacks and cleared at the end of each FixedUpdate.
    /// </summary>
    bool inside;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        inside = true;
        // Climbing starts on entry only; OnTriggerStay only keeps the flag set.
        player.StartClimbing();
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player")) inside = true;
    }

    /// <summary>
    /// If neither trigger callback set the flag since the last FixedUpdate, the player has left and
    /// climbing stops; the state check leaves a player who is not climbing alone.
    /// </summary>
    void FixedUpdate()
    {
        if (!inside && player.state == PlayerMovement.State.climbing) player.StopClimbing();
        inside = false;
    }
}

/// <summary>Scene wiring: the neon lights go to chase mode while the monster chases.</summary>
public class ChaseLights : MonoBehaviour
{
    public ShadowMonsterAI monster;
    public NeonLightFlicker[] lights;

    void Update()
    {
        // False when the monster is missing; every light gets the mode each frame, not only when
        // it changes.
        bool chasing = monster && monster.currentState == ShadowMonsterAI.State.Chase;
        foreach (NeonLightFlicker light in lights) light.SetChaseMode(chasing);
    }
}
