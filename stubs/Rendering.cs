// Stand-in for the Unity engine's render pipeline volumes (UnityEngine.Rendering) and the URP effects
// (UnityEngine.Rendering.Universal) that the game's scripts set: nothing is drawn, the values are held.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile profile = new VolumeProfile();
    }

    public class VolumeProfile
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Host side: adds an effect to the profile.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var effect = new T();
            components.Add(effect);
            return effect;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }
    }

    public class VolumeComponent { }

    public class ClampedFloatParameter
    {
        public float value;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter();
    }

    public class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter();
    }
}
