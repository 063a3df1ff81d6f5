/*
 * Runs a creepy sound manager with one clip and a fixed 0.05 s delay for 180 frames. It checks
 * that every spawned CreepySound sits at the camera's height, between minDistance and maxDistance
 * from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests : SceneTest
{
    [Fact]
    public void CreepySoundsStartBetweenMinAndMaxDistanceAtThePlayersHeight()
    {
        var sounds = new GameObject("Sounds").AddComponent<RandomCreepySoundManager>();
        sounds.creepySounds = new[] { new AudioClip("whisper", 0.5f) };
        sounds.minDelay = sounds.maxDelay = 0.05f;
        var seen = new HashSet<GameObject>();
        Vector3 ear = Camera.main.transform.position;
        for (int frame = 0; frame < 180; frame++)
        {
            Engine.Frame(CommandRunner.FrameTime);
            // seen.Add in the filter is true only for an object not seen before, so each sound is
            // checked once even if it lasts several frames.
            foreach (GameObject go in Engine.Objects.Where(go => go.name == "CreepySound" && seen.Add(go)))
            {
                Assert.Equal(ear.y, go.transform.position.y, 3);
                float distance = Vector3.Distance(go.transform.position, ear);
                // The 1e-3 margin absorbs float rounding at both ends of the range.
                Assert.InRange(distance, sounds.minDistance - 1e-3f, sounds.maxDistance + 1e-3f);
            }
        }
        // More than 20 sounds shows that the short delay kept them spawning.
        Assert.True(seen.Count > 20);
    }
}
