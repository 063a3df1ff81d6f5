/*
 * Exercises player movement through simulated key input: walking and crouching speed, the ground
 * and cooldown rules for jumping, slope gravity switching, and footstep sounds only on the ground.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules under PlayerMovement and the footsteps.</summary>
public class PlayerTests : SceneTest
{
    static Rigidbody Body => Get<Rigidbody>("Player");

    /// <summary>
    /// Holds the keys for 1.5 s to reach a steady speed and samples it, then releases them and
    /// waits 1 s so the next measurement starts from rest.
    /// </summary>
    float SpeedHolding(params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        runner.Run("wait 1.5");
        float speed = Body.linearVelocity.magnitude;
        Input.SetKeys(new KeyCode[0]);
        runner.Run("wait 1");
        return speed;
    }

    [Fact]
    public void CrouchingHalvesTheHeightAndTheSpeed()
    {
        float walking = SpeedHolding(KeyCode.W);
        Assert.Equal(3.25f, walking, 1);
        Input.SetKeys(new[] { KeyCode.LeftControl });
        Run("wait 0.5");
        // Crouching scales y to 0.5 and lowers the body from y 1 to y 0.5.
        Assert.Equal(0.5f, Player.localScale.y);
        Assert.Equal(0.5f, Player.position.y, 2);
        Assert.Equal(walking / 2, SpeedHolding(KeyCode.W, KeyCode.LeftControl), 1);
        // SpeedHolding released the keys, so the scale is back to 1.
        Assert.Equal(1f, Player.localScale.y);
    }

    [Fact]
    public void AJumpNeedsTheGroundAndWaitsOutTheCooldown()
    {
        Run("press Space", "wait 0.3");
        Assert.True(Player.position.y > 1.3f);
        // A press in mid-air gives no lift, and 0.1 s later the body is still falling.
        Run("press Space", "wait 0.1");
        Assert.True(Body.linearVelocity.y < 0f);

        Get<PlayerMovement>("Player").jumpCooldown = 2f;
        // The second press comes 1 s after the first, inside the 2 s cooldown, so the player stays
        // at y 1; the press a further second on jumps again.
        Run("wait 1", "press Space", "wait 1", "press Space", "wait 0.1");
        Assert.Equal(1f, Player.position.y, 2);
        Run("wait 1", "press Space", "wait 0.1");
        Assert.True(Player.position.y > 1.1f);
    }

    [Fact]
    public void OnlyASlopeBetweenTheLimitsTurnsBuiltInGravityOff()
    {
        var movement = Get<PlayerMovement>("Player");
        Run("wait 0.1");
        Assert.True(Body.useGravity);
        // A minimum of -1 brings the floor's slope inside the limits, and a maximum of 0 then puts
        // it outside again.
        movement.minSlopeAngle = -1f;
        Run("wait 0.1");
        Assert.False(Body.useGravity);
        movement.maxSlopeAngle = 0f;
        Run("wait 0.1");
        Assert.True(Body.useGravity);
    }

    [Fact]
    public void NoFootstepsInTheAir()
    {
        // Twenty units up with a sideways speed, the player is airborne and moving for the whole
        // second.
        Body.position = new Vector3(0, 20, 0);
        Body.linearVelocity = new Vector3(3, 0, 0);
        Assert.DoesNotContain("sound Player: step_", Run("wait 1"));
    }
}
