/*
 * Checks props and triggers: collision sounds and breaking by impact and layer, which bodies the
 * gravity gun grabs, how its joint drives ease in by mass, and that triggers ignore anything but
 * the player while a scare plays once. Crosshair and sound lines in the runner output show what
 * happened.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The rules under breakable props, collision sounds, the gravity gun and the scene's triggers.</summary>
public class PropTests : SceneTest
{
    [Fact]
    public void SlowHitsAndHitsFromOtherLayersLeaveAPropWholeAndSoftOnesSilent()
    {
        Rigidbody crate = Get<Rigidbody>("Crate");
        // A drop from 0.31 is too soft to sound; the drop from 1.55 at z 10 sounds, yet the vase
        // stays whole.
        crate.position = new Vector3(0, 0.31f, 4);
        Assert.DoesNotContain("sound Crate", Run("wait 0.5"));

        crate.position = new Vector3(0, 1.55f, 10);
        Assert.Contains("sound Crate", Run("wait 0.5"));
        Assert.NotNull(Find("Vase"));

        // On layer 0, even a hit at 15 m/s leaves the vase intact.
        crate.gameObject.layer = 0;
        crate.position = new Vector3(0, 0.6f, 6);
        crate.linearVelocity = new Vector3(0, 0, 15);
        Run("wait 0.5");
        Assert.NotNull(Find("Vase"));
    }

    [Fact]
    public void OnlyLayer10BodiesInRangeAreGrabbed()
    {
        Find("Crate").layer = 0;
        // A "+" crosshair after the click means nothing was grabbed: first the layer is wrong,
        // then a range of 3.5 is too short.
        Assert.Contains("crosshair +", Run("look 0 -20", "click 1", "wait 0.1"));
        Find("Crate").layer = 10;
        Get<GravityGun>("Player").pickupRange = 3.5f;
        Assert.Contains("crosshair +", Run("click 1", "wait 0.1"));
    }

    [Fact]
    public void GrabbingEasesTheDrivesInByMassAndDropsABodyLeftBehind()
    {
        Get<Rigidbody>("Crate").mass = 4f;
        Run("look 0 -20", "click 1");
        var joint = Get<ConfigurableJoint>("Crate");
        // Just after the grab the spring is 10–20% of 5000 / mass (125–250 for mass 4) and the
        // damper 10–20% of 50 / mass.
        Assert.InRange(joint.xDrive.positionSpring, 5000f / 4 * 0.1f, 5000f / 4 * 0.2f);
        Assert.InRange(joint.slerpDrive.positionDamper, 50f / 4 * 0.1f, 50f / 4 * 0.2f);
        Run("wait 0.35");
        // By 0.35 s the drives reach full strength: spring 5000 / 4 = 1250 and z damper 100 / 4 =
        // 25.
        Assert.Equal(5000f / 4, joint.xDrive.positionSpring, 2);
        Assert.Equal(100f / 4, joint.zDrive.positionDamper, 2);

        // A crate 20 units away is dropped, which puts it back on layer 10, turns gravity on and
        // removes the joint.
        Get<Rigidbody>("Crate").position = new Vector3(0, 0.3f, 20);
        Assert.Contains("crosshair +", Run("wait 0.1"));
        Assert.Equal(10, Find("Crate").layer);
        Assert.True(Get<Rigidbody>("Crate").useGravity);
        Assert.Null(Get<ConfigurableJoint>("Crate"));
    }

    [Fact]
    public void TriggersAnswerOnlyThePlayerAndScaresPlayOnce()
    {
        // With gravity off, the Crawler stays where it is placed inside each trigger.
        Get<Rigidbody>("Crawler").useGravity = false;
        string seen = "";
        foreach (string trigger in new[] { "Collectible 1", "PropScareTrigger", "MimicTrigger", "LiftTrigger", "SpawnScareTrigger", "KillZone" })
        {
            Find("Crawler").transform.position = Find(trigger).transform.position;
            seen += Run("wait 0.2");
        }
        // No trigger sound or effect may appear for a body that is not the player.
        Assert.DoesNotMatch("collect|scare_sting|mimic_scream|lift_voice|death|created", seen);
        Assert.NotNull(Find("Collectible 1"));

        // Walking in, out and back in through the scare trigger still gives a single sting.
        seen = Run("look 135 0", "hold W 1.5", "hold S 1.5", "hold W 1.5");
        Assert.Single(Regex.Matches(seen, "scare_sting"));
    }
}
