/*
 * Checks the fuse box rules by moving fuses onto the boxes and then letting one second pass. A
 * matching fuse in a box with no insert point still turns FuseLights on and EmergencyLights off. A
 * fuse with the wrong id is not taken: it logs nothing, stays a moving body, and leaves the door,
 * the plugged fuse and the lights as they were.
 */
using UnityEngine;
using Xunit;

public class FuseTests : SceneTest
{
    [Fact]
    public void AFuseBoxWithoutAnInsertPointKeepsItsLightsOnWhileTheFuseSitsInIt()
    {
        var box = Get<FuseBox2>("FuseBox2");
        box.insertPoint = null;
        Find("Fuse2").transform.position = box.transform.position;
        Run("wait 1");
        Assert.True(Find("FuseLights").activeSelf);
        Assert.False(Find("EmergencyLights").activeSelf);
    }

    [Fact]
    public void AWrongFuseIsNeitherTakenNorConsumed()
    {
        Find("SpareFuse").transform.position = Find("FuseBox").transform.position;
        // Changing only this id is enough to make Fuse2 a wrong fuse for FuseBox2, even though it
        // sits right in the box.
        Get<Fuse2>("Fuse2").fuseId = "Other";
        Find("Fuse2").transform.position = Find("FuseBox2").transform.position;
        string seen = Run("wait 1");
        Assert.DoesNotContain("log:", seen);
        Assert.NotNull(Find("SpareFuse"));
        Assert.True(Find("Door").activeSelf);
        Assert.False(Find("PluggedFuse").activeSelf);
        Assert.False(Get<Rigidbody>("Fuse2").isKinematic);
        Assert.False(Find("FuseLights").activeSelf);
        Assert.True(Find("EmergencyLights").activeSelf);
    }
}
