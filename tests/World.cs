using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh world built by the example's own scenes, with the game's static
/// state as it was before the first test.
/// </summary>
public static class World
{
    static Dictionary<FieldInfo, object> initial;
    static StringWriter output;
    public static string Prefs;

    /// <summary>What the game and the stand-ins printed since the world started.</summary>
    public static string Log { get { return output.ToString(); } }

    public static void Start(bool keepPrefs = false)
    {
        IEnumerable<System.Type> types = typeof(GameManager).Assembly.GetTypes()
            .Concat(typeof(AdHandler).Assembly.GetTypes().Where(t => t.Namespace == null || t == typeof(Screen)));
        if (initial == null)
        {
            initial = new Dictionary<FieldInfo, object>();
            foreach (System.Type t in types.Where(t => !t.IsGenericTypeDefinition))
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) initial[f] = f.GetValue(null);
            }
        }
        foreach (KeyValuePair<FieldInfo, object> kv in initial)
        {
            object v = kv.Value;
            // A collection starts empty again; everything else gets its first value back.
            if (v != null && !(v is Object) && !v.GetType().IsValueType && !(v is string)) v = System.Activator.CreateInstance(v.GetType());
            kv.Key.SetValue(null, v);
        }
        if (!keepPrefs || Prefs == null)
        {
            Prefs = Path.GetTempFileName();
            File.Delete(Prefs);
        }
        output = new StringWriter();
        System.Console.SetOut(output);
        Scenes.Start(Prefs);
        Frames(5);
    }

    public static void Frames(int n) { Commands.Frames(n); }

    public static string Run(string line) { return Commands.Run(line); }

    public static string Screen() { return Commands.Screenshot(); }

    /// <summary>Starts a round in the stunt city and goes on to the HUD.</summary>
    public static void Round()
    {
        Screen_Manager.Instance.Screen_MainGame(true);
        Frames(10);
        Screen_Manager.Instance.Element_MobileHUD();
        Frames(5);
    }

    /// <summary>Ends the level with health on, retries, and goes on to the new round's HUD.</summary>
    public static void Retry()
    {
        GameManager.Instance.healthEnabled = true;
        GameManager.Instance.updateHealth(0);
        Frames(5);
        Screen_Manager.Instance.Element_RetryLevel();
        Run("wait 2.5");
        Screen_Manager.Instance.Element_MobileHUD();
        Frames(2);
    }
}
