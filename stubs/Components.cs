// Stand-in for the Unity engine (UnityEngine): audio, lights and cameras as the game's scripts use
// them. A clip is a blank placeholder with a name and a length; nothing is heard, each sound is told
// to the host as it starts. Also the stand-ins for TextMeshPro's text (TMPro) and for the procedural
// mimic asset (MimicSpace).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }

        /// <summary>Host side: a blank placeholder clip.</summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool loop;
        [System.NonSerialized] bool playing, paused;
        [System.NonSerialized] double end, left;

        /// <summary>True for the clip's length after Play, or until Stop while loop is set; false while paused.</summary>
        public bool isPlaying => playing && !paused && (loop || Engine.Now < end);

        public void Play()
        {
            playing = true;
            paused = false;
            end = Engine.Now + (clip ? clip.length : 0f);
            Engine.Say("sound " + name + ": " + (clip ? clip.name : "(no clip)"));
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Engine.Say("sound " + name + ": " + clip.name);

        public void Stop() => playing = paused = false;

        public void Pause()
        {
            if (!isPlaying) return;
            paused = true;
            left = end - Engine.Now;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            end = Engine.Now + left;
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active, enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Running<Camera>())
                    if (camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        /// <summary>Only the centre of the view is asked for: the ray along the camera's forward.</summary>
        public Ray ViewportPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
    }
}

namespace TMPro
{
    /// <summary>Stand-in for TextMeshPro's text component: it only holds its text.</summary>
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace MimicSpace
{
    /// <summary>Stand-in for the procedural mimic asset: it animates legs from velocity; here it only holds it.</summary>
    public class Mimic : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Vector3 velocity;
    }
}
