using UnityEngine;
using Xunit;

public class MonsterTests : SceneTest
{
    /// <summary>The scene's monster and a listening one made from the spawn trigger's prefab, both started.</summary>
    static MonoBehaviour[] Monsters(Vector3 copyPosition)
    {
        GameObject prefab = Object.FindFirstObjectByType<MonsterSpawnTrigger>().monster;
        var copy = Object.Instantiate(prefab, copyPosition, Quaternion.identity).GetComponent<ShadowMonsterAICopy>();
        Engine.Frame(CommandRunner.FrameTime);
        return new MonoBehaviour[] { Get<ShadowMonsterAI>("ShadowMonster"), copy };
    }

    static string State(MonoBehaviour ai) => Field<object>(ai, "currentState").ToString();

    [Fact]
    public void WanderingMonstersHauntBehindThePlayerAndFlee()
    {
        Player.position = new Vector3(0, 1, -32);
        foreach (MonoBehaviour ai in Monsters(new Vector3(8, 0, -55)))
        {
            SetField(ai, "hauntTimer", 0.3f);
            Until(() => State(ai) != "Wander", 1f);
            Assert.Equal("Flee", State(ai));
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
                float lasted = Until(() => State(ai) != "Chase", 10f);
                Assert.True(State(ai) == "Flee", ai.GetType().Name + " chase " + chase + " ended in " + State(ai) + " at " + ai.transform.position + " after " + lasted);
                Assert.True(lasted >= Field<float>(ai, "loseSightTime"), "chase " + chase + " lasted " + lasted);
            }
    }
}
