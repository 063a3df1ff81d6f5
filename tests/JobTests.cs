/*
 * Drives the game's scene with text commands (look, hold, click, wait and restart) and checks
 * gameplay features through the text that Run returns and through component state. The tests match
 * log substrings such as "sound X: clip", "shown", "hidden", "created" and "destroyed", or read
 * components through Get, Find and Field. Inside a test, order matters: each Run continues from
 * where the earlier commands left the player, the camera and the objects. Some checks also use the
 * positions in the text to order events, where IndexOf of one event must come before another.
 */
using System.Linq;
using MimicSpace;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>One test a job the scripts offer, started as a player starts it, through the start command.</summary>
public class JobTests : SceneTest
{
    [Fact]
    public void WalkSprintCrouchJumpLook()
    {
        Run("look 90 0", "hold W 1");
        float walked = Player.position.x;
        Assert.InRange(walked, 2f, 3.5f);
        // Z staying near zero shows that yaw 90 points walking along +x.
        Assert.InRange(Player.position.z, -0.01f, 0.01f);
        Run("hold W+LeftShift 1");
        // In the same one second, sprinting must cover more than walked + 1. For example, with
        // walked = 2.5 it must gain more than 3.5.
        Assert.True(Player.position.x - walked > walked + 1f);
        // The look command adds to the current angles: yaw 90 − 60 = 30. The pitch is shown with
        // the opposite sign of the command's second value, so +10 reads as −10.
        Assert.Contains("yaw 30.0 pitch -10.0", Run("look -60 10"));
        // Adding 200 would take the pitch far past straight down, so it reads exactly −90. This
        // shows the pitch is clamped.
        Assert.Contains("pitch -90.0", Run("look 0 200"));
    }

    [Fact]
    public void ClimbingAndFlyingModes()
    {
        Run("look 160 60", "hold W 2.5");
        var movement = Get<PlayerMovement>("Player");
        Assert.Equal(PlayerMovement.State.climbing, movement.state);
        Assert.False(Get<Rigidbody>("Player").useGravity);
        Assert.True(Player.position.y > 2.5f);

        Run("hold W 6");
        Assert.Equal(PlayerMovement.State.walking, movement.state);
        Assert.True(Get<Rigidbody>("Player").useGravity);
    }

    [Fact]
    public void Footsteps()
    {
        Assert.Contains("sound Player: step_", Run("hold W 1", "wait 1"));
        Assert.DoesNotContain("sound Player: step_", Run("wait 1"));
    }

    [Fact]
    public void GravityGun()
    {
        Assert.Contains("crosshair o", Run("look 0 -20", "click 1", "wait 0.5"));
        var crate = Get<Rigidbody>("Crate");
        // The expected hold point is 3 units along the camera's forward direction.
        Vector3 holdPoint = Find("Main Camera").transform.position + Find("Main Camera").transform.forward * 3f;
        Assert.True(Vector3.Distance(crate.position, holdPoint) < 0.5f);
        // The crosshair shows "o" while an object is held and "+" after it is let go.
        Assert.Contains("crosshair +", Run("click 1", "wait 0.1"));
        Assert.True(crate.useGravity);
        Run("click 1", "look 0 20", "wait 0.5", "click 0", "wait 0.1");
        // The throw is checked with a precision of one decimal place, so any z velocity that
        // rounds to 15.0 passes.
        Assert.Equal(15f, crate.linearVelocity.z, 1);
    }

    [Fact]
    public void CollectToWin()
    {
        string seen = Run("look 90 0", "hold W 2");
        Assert.Contains("sound GameController: collect", seen);
        // After the first pickup, the counter reads "1/2" and the menu stays hidden. The second
        // pickup below ends the game.
        Assert.Contains("counter \"1/2\" | menu \"\" hidden", seen);

        seen = Run("hold W 2");
        Assert.Contains("sound GameController: win", seen);
        Assert.Contains("destroyed ShadowMonster", seen);
        Assert.Contains("menu \"You won!!!\" shown | cursor None", seen);
        Assert.False(Get<PlayerMovement>("Player").enabled);
        // No Collectible is left in the scene after winning.
        Assert.Null(Object.FindFirstObjectByType<Collectible>());
    }

    [Fact]
    public void DeathAndRestart()
    {
        // The test needs this chance at zero so that the run ends in the death menu within the 20
        // seconds Until allows.
        Get<ShadowMonsterAI>("ShadowMonster").watchToFleeChance = 0f;
        Run("look 180 0", "hold W+LeftShift 9");
        Until(() => Find("Menu").activeSelf, 20f);
        Assert.Contains("counter \"0/2\" | menu \"You died.\" shown | cursor None", Run("wait 0.1"));
        Assert.Null(Find("ShadowMonster"));
        Assert.False(Get<PlayerMovement>("Player").enabled);

        string seen = Run("restart");
        Assert.Contains("scene Level loaded", seen);
        // Restart must put the whole status line back to its start: the player at (0, 1, 0) facing
        // yaw 0, the counter at 0/2 and the cursor locked.
        Assert.Contains("player (0.00, 1.00, 0.00) yaw 0.0 pitch -0.0 | crosshair + | counter \"0/2\" | menu \"\" hidden | cursor Locked", seen);
        Assert.NotNull(Find("ShadowMonster"));
    }

    [Fact]
    public void FuseOpensADoor()
    {
        string seen = Run("look -90 -20", "click 1", "hold W 2");
        Assert.Contains("log: Correct fuse inserted!", seen);
        Assert.Contains("hidden Door", seen);
        Assert.Contains("shown PluggedFuse", seen);
        Assert.Contains("destroyed Fuse", seen);
        Assert.NotNull(Find("SpareFuse"));
    }

    [Fact]
    public void FusePowersTheLights()
    {
        Run("look -45 -20", "click 1", "hold W 2");
        Assert.DoesNotContain("sound FuseNeon", output.ToString()); // its light starts hidden, so it doesn't buzz yet
        string seen = Run("click 1", "wait 0.2");
        Assert.Contains("Lights ON", seen);
        // The lights must be shown before the neon buzz starts.
        Assert.True(seen.IndexOf("shown FuseLights") < seen.IndexOf("sound FuseNeon: neon_buzz"));
        Assert.True(Find("FuseLights").activeSelf);
        Assert.False(Find("EmergencyLights").activeSelf);
        Assert.True(Get<Rigidbody>("Fuse2").isKinematic);

        // A further click takes the lights back to the emergency set.
        Run("click 1", "wait 0.2");
        Assert.False(Find("FuseLights").activeSelf);
        Assert.True(Find("EmergencyLights").activeSelf);
    }

    [Fact]
    public void BreakableProps()
    {
        string seen = Run("look 0 -20", "click 1", "look 0 20", "wait 0.5", "click 0", "wait 1");
        Assert.Contains("created VaseBroken(Clone)", seen);
        Assert.Contains("sound VaseBroken(Clone): vase_shatter", seen);
        Assert.Contains("destroyed Vase", seen);
        // The broken vase's sound pitch must fall in the range 0.8 to 1.2.
        Assert.InRange(Get<AudioSource>("VaseBroken(Clone)").pitch, 0.8f, 1.2f);
        // The broken vase brings exactly two Shard objects, and both are gone after five more
        // seconds.
        Assert.Equal(2, Engine.Objects.Count(go => go.name == "Shard"));
        Assert.Contains("destroyed VaseBroken(Clone)", Run("wait 5"));
        Assert.Equal(0, Engine.Objects.Count(go => go.name == "Shard"));
    }

    [Fact]
    public void CollisionSounds()
    {
        Run("look 0 -20", "click 1", "wait 0.5");
        Assert.Contains("sound Crate: crate_hit_", Run("click 1", "wait 1"));
    }

    [Fact]
    public void ScreenEffects()
    {
        var blur = Intensity<MotionBlur>();
        Assert.Equal(0f, blur.value);
        Run("look 135 0", "hold W 1.5", "wait 1");
        Assert.InRange(blur.value, 0.2f, 0.5f);
        // These positions are compared as strings, so the check holds only to the precision
        // Vector3.ToString prints. Here the shake must have moved the camera off its rest point.
        Assert.NotEqual(new Vector3(0, 0.75f, 0).ToString(), Find("Main Camera").transform.localPosition.ToString());
        Get<CameraShakeSource>("LampLoopShake").Stop();
        Get<MotionBlurSource>("LampBlur").Stop();
        Run("wait 0.1");
        // Once both lamp effects are stopped, a tenth of a second must be enough for the blur to
        // fall back to zero and the camera to return to (0, 0.75, 0).
        Assert.Equal(0f, blur.value);
        Assert.Equal(new Vector3(0, 0.75f, 0).ToString(), Find("Main Camera").transform.localPosition.ToString());
    }

    [Fact]
    public void IntroCinematic()
    {
        string seen = Run("wait 25");
        string[] steps = { "[5.00] sound IntroLightSwitch: light_on", "[5.00] shown IntroLight", "[8.00] sound IntroCinematic: intro_voice_1",
            "[12.00] sound IntroCinematic: intro_voice_2", "[16.00] sound IntroLift: lift_hum", "[17.75] sound Radio: good_luck" };
        // The steps are filtered to those that appear in the log and then sorted by where they
        // first appear. The result equals the full list only when every step is present and in
        // this order.
        Assert.Equal(steps, steps.Where(seen.Contains).OrderBy(seen.IndexOf));
        Assert.Equal(new Vector3(15, 4, 5).ToString(), Find("IntroLift").transform.position.ToString());
        Assert.Equal(1f, Intensity<MotionBlur>().value);
        Assert.NotEqual(new Vector3(0, 0.75f, 0).ToString(), Find("Main Camera").transform.localPosition.ToString());
    }

    [Fact]
    public void LiftCinematic()
    {
        string seen = Run("look 45 0", "hold W 1.5", "wait 9");
        Assert.Contains("sound LiftTrigger: lift_voice_1", seen);
        Assert.Contains("sound Lift: lift_hum", seen);
        Assert.Equal(new Vector3(8, 4, 8).ToString(), Find("Lift").transform.position.ToString());
        Assert.False(Get<AudioSource>("Lift").isPlaying);
    }

    [Fact]
    public void FallingPropScare()
    {
        string seen = Run("look 135 0", "hold W 1.5", "wait 2");
        Assert.Contains("sound PropScareTrigger: scare_sting", seen);
        Assert.Contains("sound FallingLamp: fallinglamp_crash", seen);
        // Checked to two decimal places: the lamp must end at a height of 0.30.
        Assert.Equal(0.3f, Find("FallingLamp").transform.position.y, 2);
        // Field reads the named isActive flag of the shake and blur sources. The impact shake must
        // have finished, while the loop shake and the blur are still running.
        Assert.False(Field<bool>(Get<CameraShakeSource>("LampImpactShake"), "isActive"));
        Assert.True(Field<bool>(Get<CameraShakeSource>("LampLoopShake"), "isActive"));
        Assert.True(Field<bool>(Get<MotionBlurSource>("LampBlur"), "isActive"));
    }

    [Fact]
    public void MonsterSpawnScare()
    {
        string seen = Run("look -135 0", "hold W 1.5");
        Assert.Contains("sound SpawnScareTrigger: scare_sting", seen);
        Assert.Contains("created ListeningMonster(Clone)", seen);
        // The spawned monster must appear within one unit of (−13, 0, −13).
        Assert.True(Vector3.Distance(Find("ListeningMonster(Clone)").transform.position, new Vector3(-13, 0, -13)) < 1f);
        Assert.False(Get<Rigidbody>("FallingShelf").isKinematic);
    }

    [Fact]
    public void MimicScare()
    {
        string seen = Run("look 180 0", "hold W 4", "wait 4");
        Assert.Contains("sound MimicTrigger: mimic_scream", seen);
        Assert.Contains("sound MimicRig: mimic_scuttle", seen);
        // The model must be shown before it is hidden again.
        Assert.True(seen.IndexOf("shown MimicModel") < seen.IndexOf("hidden MimicModel"));
        Assert.Equal(new Vector3(7, 0, -16).ToString(), Find("MimicRig").transform.position.ToString());
    }

    [Fact]
    public void MimicLegsFollowMotion()
    {
        Get<Rigidbody>("Crawler").AddForce(new Vector3(2, 0, 0), ForceMode.VelocityChange);
        Run("wait 0.1");
        // The ShadowMonster's Mimic velocity must follow its NavMeshAgent's velocity to within
        // 0.05 and must not be zero.
        Assert.True(Vector3.Distance(Get<NavMeshAgent>("ShadowMonster").velocity, Get<Mimic>("ShadowMonster").velocity) < 0.05f);
        Assert.NotEqual(Vector3.zero, Get<Mimic>("ShadowMonster").velocity);
        Assert.Equal(Get<Rigidbody>("Crawler").linearVelocity, Get<Mimic>("Crawler").velocity);
        // VelocityChange adds 2 to x without dividing by mass. With zero damping, x stays 2 to
        // three decimals after 0.1 s, since gravity only changes y.
        Assert.Equal(2f, Get<Mimic>("Crawler").velocity.x, 3);
    }

    [Fact]
    public void NeonFlicker()
    {
        var light = Get<Light>("Neon 1");
        Until(() => output.ToString().Contains("sound Neon 1: neon_flicker_"), 31f);
        float lowest = light.intensity;
        // Samples the light over the next three frames after the flicker sound and keeps the
        // lowest value. It must have dipped below 1.99 but not under 0.2.
        for (int frame = 0; frame < 3; frame++, Engine.Frame(CommandRunner.FrameTime)) lowest = Mathf.Min(lowest, light.intensity);
        Assert.InRange(lowest, 0.2f, 1.99f);
    }

    [Fact]
    public void DistantCreepySounds()
    {
        string seen = Run("wait 31");
        Assert.Contains("created CreepySound", seen);
        Assert.Contains("sound CreepySound: whisper_", seen);
        Assert.Contains("destroyed CreepySound", seen);
    }

    [Fact]
    public void ShadowMonster()
    {
        var monster = Get<ShadowMonsterAI>("ShadowMonster");
        Assert.Equal(ShadowMonsterAI.State.Wander, monster.currentState);
        string seen = Run("look 180 0", "hold W+LeftShift 9");
        Assert.Contains("sound ShadowMonster: monster_step_", seen);
        int watch = seen.IndexOf("sound ShadowMonster: monster_notice");
        Assert.True(watch > 0);
        // After the notice sound, either a flee or a growl sound must follow.
        Assert.Matches("sound ShadowMonster: (monster_flee|growl_)", seen.Substring(watch));
    }

    [Fact]
    public void ListeningMonster()
    {
        string seen = Run("look -135 0", "hold W+LeftShift 3");
        // The notice sound must come before the growl, and the clone must end in the Chase state.
        Assert.True(seen.IndexOf("sound ListeningMonster(Clone): monster_notice") < seen.IndexOf("sound ListeningMonster(Clone): growl_"));
        Assert.Equal(ShadowMonsterAICopy.State.Chase, Get<ShadowMonsterAICopy>("ListeningMonster(Clone)").currentState);
    }
}
