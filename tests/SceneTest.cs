/*
 * Base for the scene tests: each instance gets a fresh CommandRunner writing into its own
 * StringWriter. Helpers find scene objects by name, read and write private fields and call methods
 * by reflection, and run frames until a condition holds. Parallel runs are turned off for the
 * whole assembly because every test drives the same static Engine and game time.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the start command's scene afresh and plays it through the command runner.</summary>
public abstract class SceneTest
{
    protected readonly StringWriter output = new StringWriter();
    protected readonly CommandRunner runner;

    protected SceneTest() => runner = new CommandRunner(output);

    protected string Run(params string[] commands)
    {
        // Records the output length so that only the text these commands write is returned.
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands) runner.Run(command);
        return output.ToString().Substring(start);
    }

    /// <summary>
    /// Returns null when no object has the name, so Get on a missing name fails on that null.
    /// </summary>
    protected static GameObject Find(string name) => Engine.Objects.FirstOrDefault(go => go.name == name);
    protected static T Get<T>(string name) => Find(name).GetComponent<T>();
    protected static Transform Player => Find("Player").transform;

    /// <summary>
    /// Reads the intensity field of the one component of type T in the Global Volume profile;
    /// Single throws if there is none or more than one.
    /// </summary>
    protected static ClampedFloatParameter Intensity<T>() where T : VolumeComponent =>
        (ClampedFloatParameter)typeof(T).GetField("intensity").GetValue(Get<Volume>("Global Volume").profile.components.OfType<T>().Single());

    static FieldInfo FieldInfo(object target, string name)
    {
        // Walks up the base types because GetField on a derived type does not return a base
        // class's private fields; a name found nowhere ends in an exception once the base types
        // run out.
        for (System.Type t = target.GetType(); ; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) is FieldInfo field) return field;
    }

    protected static T Field<T>(object target, string name) => (T)FieldInfo(target, name).GetValue(target);
    protected static void SetField(object target, string name, object value) => FieldInfo(target, name).SetValue(target, value);

    /// <summary>
    /// Unlike Field, this looks only on the runtime type and passes no arguments, so only
    /// parameterless methods fit.
    /// </summary>
    protected static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

    /// <summary>Runs frames until the condition holds, for at most that much game time; returns the time it took.</summary>
    protected static float Until(System.Func<bool> condition, float seconds)
    {
        float start = Time.time;
        while (!condition() && Time.time - start < seconds) Engine.Frame(CommandRunner.FrameTime);
        return Time.time - start;
    }
}
