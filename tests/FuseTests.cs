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
}
