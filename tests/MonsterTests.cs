/*
 * Drives the scene's wandering monster and a second one spawned from the spawn trigger's prefab
 * through their Wander, Watch, Chase and Flee states, and checks the transitions against each AI's
 * own tuning fields. Private fields and methods are reached by reflection through the SceneTest
 * helpers. Game time moves only through Engine frames, so each assertion reads the state after a
 * bounded run of frames. Several tests run the same checks on both monster types in turn.
 */
using UnityEngine;
using Xunit;

public class MonsterTests : SceneTest
{
    /// <summary>The scene's monster and a listening one made from the spawn trigger's prefab, both started.</summary>
    static MonoBehaviour[] Monsters(Vector3 copyPosition)
    {
        GameObject prefab = Object.FindFirstObjectByType<MonsterSpawnTrigger>().monster;
        // The copy is placed at the caller's position so each test can choose its spot; the frame
        // that follows lets its start-up code run before it is used.
        var copy = Object.Instantiate(prefab, copyPosition, Quaternion.identity).GetComponent<ShadowMonsterAICopy>();
        Engine.Frame(CommandRunner.FrameTime);
        // Index 1 is the copy, which later tests cast to ShadowMonsterAICopy.
        return new MonoBehaviour[] { Get<ShadowMonsterAI>("ShadowMonster"), copy };
    }

    /// <summary>
    /// currentState is read by name and turned into a string, so one helper serves both AI types
    /// even though their State enums differ.
    /// </summary>
    static string State(MonoBehaviour ai) => Field<object>(ai, "currentState").ToString();

    [Fact]
    public void WanderingMonstersHauntBehindThePlayerAndFlee()
    {
        Player.position = new Vector3(0, 1, -32);
        foreach (MonoBehaviour ai in Monsters(new Vector3(8, 0, -55)))
        {
            // A hauntTimer of 0.3 makes the haunt begin about 0.3 s in instead of waiting out the
            // timer.
            SetField(ai, "hauntTimer", 0.3f);
            Until(() => State(ai) != "Wander", 1f);
            Assert.Equal("Flee", State(ai));
            // The player stands at z -32, and the expected spot (0, 0, -37) is 5 units behind them
            // on the ground, allowed within 0.5.
            Assert.True(Vector3.Distance(ai.transform.position, new Vector3(0, 0, -37)) < 0.5f, ai.transform.position.ToString());
        }
    }

    [Fact]
    public void ASecondChaseAlsoLastsLoseSightTimeBeforeFleeing()
    {
        foreach (MonoBehaviour ai in Monsters(new Vector3(5, 0, -50)))
            for (int chase = 1; chase <= 2; chase++)
            {
                Call(ai, "StartChase");
                // Until returns the game time the chase lasted, which is compared with
                // loseSightTime below; the 10 s cap stops a chase that never ends from hanging the
                // test.
                float lasted = Until(() => State(ai) != "Chase", 10f);
                Assert.True(State(ai) == "Flee", ai.GetType().Name + " chase " + chase + " ended in " + State(ai) + " at " + ai.transform.position + " after " + lasted);
                Assert.True(lasted >= Field<float>(ai, "loseSightTime"), "chase " + chase + " lasted " + lasted);
            }
    }

    /// <summary>
    /// A negative distance gives a point behind the monster; Vector3.up lifts it one unit.
    /// </summary>
    static Vector3 Ahead(MonoBehaviour ai, float distance) => ai.transform.position + ai.transform.forward * distance + Vector3.up;

    /// <summary>Runs frames with the player heard: moving back and forth faster than hearVelocity.</summary>
    static void Heard(float seconds)
    {
        // Once each 1/60 s of game time the x velocity flips between +6 and -6, so the player
        // stays heard while hardly moving.
        for (float end = Time.time + seconds; Time.time < end; Engine.Frame(CommandRunner.FrameTime))
            Get<Rigidbody>("Player").linearVelocity = new Vector3((Time.time * 60f % 2f < 1f ? 6f : -6f), 0, 0);
    }

    [Fact]
    public void SightOrSoundStartsAWatchThatTimesOutWithoutConfirmation()
    {
        var monster = Get<ShadowMonsterAI>("ShadowMonster");
        // Six units straight ahead puts the player in view, and 0.02 s is enough for the watch to
        // begin.
        Player.position = Ahead(monster, 6f);
        Run("wait 0.02");
        Assert.Equal(ShadowMonsterAI.State.Watch, monster.currentState);
        Player.position = new Vector3(0, 1, 0);
        // The watch is expected to lapse about watchTime after the player leaves view.
        Assert.Equal(monster.watchTime, Until(() => monster.currentState != ShadowMonsterAI.State.Watch, 3f), 1);
        Assert.Equal(ShadowMonsterAI.State.Wander, monster.currentState);

        // Behind the monster the player can't be seen, so the Watch that follows comes from
        // hearing alone.
        Player.position = Ahead(monster, -4f);
        Heard(0.05f);
        Assert.Equal(ShadowMonsterAI.State.Watch, monster.currentState);
    }

    [Fact]
    public void AConfirmedWatchFleesOrChasesAsTheChanceSaysAndAFlightEndsInWander()
    {
        var monster = Get<ShadowMonsterAI>("ShadowMonster");
        // A chance of 1 forces flight and 0 below forces a chase, which makes the random choice
        // predictable.
        monster.watchToFleeChance = 1f;
        Player.position = Ahead(monster, 6f);
        // 0.7 s of steady sight confirms the watch.
        Run("wait 0.7");
        Assert.Equal(ShadowMonsterAI.State.Flee, monster.currentState);
        Until(() => monster.currentState != ShadowMonsterAI.State.Flee, 10f);
        Assert.Equal(ShadowMonsterAI.State.Wander, monster.currentState);
        // Back in Wander, the navmesh agent is left with no path.
        Assert.False(monster.agent.hasPath);

        monster.watchToFleeChance = 0f;
        Player.position = Ahead(monster, 6f);
        Run("wait 0.7");
        Assert.Equal(ShadowMonsterAI.State.Chase, monster.currentState);
    }

    [Fact]
    public void WithNoReachableFleePointTheMonsterWandersAgain()
    {
        var monster = Get<ShadowMonsterAI>("ShadowMonster");
        // From (10, 0, 10) the test expects no flee point to be reachable, so StartFlee falls back
        // to Wander.
        monster.agent.Warp(new Vector3(10, 0, 10));
        monster.currentState = ShadowMonsterAI.State.Chase;
        Call(monster, "StartFlee");
        Assert.Equal(ShadowMonsterAI.State.Wander, monster.currentState);
    }

    [Fact]
    public void AListenerChasesOnlyAfterHearTimeOfHearingWithinListenTime()
    {
        var copy = (ShadowMonsterAICopy)Monsters(new Vector3(-13, 0, -13))[1];
        Player.position = Ahead(copy, -4f);
        Heard(0.5f);
        Assert.Equal(ShadowMonsterAICopy.State.Watch, copy.currentState);
        // Hearing stopped 0.5 s into the watch, so it is expected to lapse after listenTime minus
        // 0.5 more.
        Assert.Equal(copy.listenTime - 0.5f, Until(() => copy.currentState != ShadowMonsterAICopy.State.Watch, 3f), 1);
        Assert.Equal(ShadowMonsterAICopy.State.Wander, copy.currentState);

        Player.position = Ahead(copy, -4f);
        // 0.5 s of hearing was not enough above; 0.6 s, a 0.3 s pause and then 0.5 s more add up
        // to a chase within listenTime.
        Heard(0.6f);
        Run("wait 0.3");
        Assert.Equal(ShadowMonsterAICopy.State.Watch, copy.currentState);
        Heard(0.5f);
        Assert.Equal(ShadowMonsterAICopy.State.Chase, copy.currentState);
    }

    [Fact]
    public void ALookingListenerDecidesAtOnceWhenSightIsLost()
    {
        var copy = (ShadowMonsterAICopy)Monsters(new Vector3(-13, 0, -13))[1];
        copy.watchToFleeChance = 1f;
        Player.position = Ahead(copy, 6f);
        Run("wait 0.02");
        Assert.Equal(ShadowMonsterAICopy.State.Watch, copy.currentState);
        // Moving the player to the origin breaks sight, and a listener that was looking decides
        // within 0.02 s instead of waiting out its watch.
        Player.position = new Vector3(0, 1, 0);
        Run("wait 0.02");
        Assert.Equal(ShadowMonsterAICopy.State.Flee, copy.currentState);
    }
}
