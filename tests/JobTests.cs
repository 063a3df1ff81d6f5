using TMPro;
using UnityEngine;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, started as a player starts it, through the start command.</summary>
public class JobTests : SceneTest
{
    [Fact]
    public void Job05_CollectToWin()
    {
        string seen = Run("look 90 0", "hold W 2");
        Assert.Contains("sound GameController: collect", seen);
        Assert.Contains("counter \"1/2\" | menu \"\" hidden", seen);

        seen = Run("hold W 2");
        Assert.Contains("sound GameController: win", seen);
        Assert.Contains("destroyed ShadowMonster", seen);
        Assert.Contains("menu \"You won!!!\" shown | cursor None", seen);
        Assert.False(Get<PlayerMovement>("Player").enabled);
        Assert.Null(Object.FindFirstObjectByType<Collectible>());
    }
}
