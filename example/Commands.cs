// The host's commands: frames, keys, taps, contacts, moves, and reading or calling the scripts, as
// the engine's player, the touch screen and the physics would deliver them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Commands
{
    /// <summary>
    /// One simulated frame of 1/60 s; Frames runs every frame with this step, and "wait" converts
    /// seconds to frames with it.
    /// </summary>
    const float FrameLength = 1f / 60f;

    /// <summary>Runs one command line; returns what it prints, or null.</summary>
    public static string Run(string line)
    {
        // Empty entries are dropped, so extra spaces between words are ignored; a command missing
        // a later word throws when that word is read, and Program prints the error.
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); return null;
            // Seconds round to the nearest whole frame count: wait 0.5 gives 0.5 / (1/60) = 30
            // frames, and wait 0.01 gives 0.6, which rounds to 1.
            case "wait": Frames((int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) / FrameLength)); return null;
            case "key":
                EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
                // One frame after the press lets scripts see the key during their update.
                Frames(1);
                return null;
            case "call": return Call(w[1], w.Skip(2).ToArray());
            case "click": Find(w[1]).SendMessage("OnClick"); return null;
            // The first object receives the message carrying the second object's collider, so the
            // order of the two names matters.
            case "trigger": Find(w[1]).SendMessage("OnTriggerEnter", Find(w[2]).collider); return null;
            case "untrigger": Find(w[1]).SendMessage("OnTriggerExit", Find(w[2]).collider); return null;
            case "hit":
                GameObject target = Find(w[1]);
                // The other body is the player's car when one exists, else the target itself; the
                // number becomes the z of the vector passed to Collision.
                GameObject other = Motorcycle_Controller.playerCar != null ? Motorcycle_Controller.playerCar.gameObject : target;
                target.SendMessage("OnCollisionEnter", new Collision(other, new Vector3(0, 0, Num(w[2]))));
                return null;
            case "move":
                Transform t = Find(w[1]).transform;
                t.position = new Vector3(Num(w[2]), Num(w[3]), Num(w[4]));
                // Angles are applied only when all three follow the position, that is with eight
                // or more words.
                if (w.Length > 7) t.eulerAngles = new Vector3(Num(w[5]), Num(w[6]), Num(w[7]));
                return null;
            case "print":
                MemberInfo m = Member(w[1], out object owner);
                return Show(m is FieldInfo ? ((FieldInfo)m).GetValue(owner) : ((PropertyInfo)m).GetValue(owner));
            case "set":
                m = Member(w[1], out owner);
                Type type = m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
                // Everything after the member name is rejoined with single spaces, so a string
                // value may contain spaces, but runs of spaces collapse to one.
                object value = Convert(string.Join(" ", w.Skip(2)), type);
                if (m is FieldInfo) ((FieldInfo)m).SetValue(owner, value);
                else ((PropertyInfo)m).SetValue(owner, value);
                return null;
            case "screen": return Screenshot();
        }
        throw new ArgumentException("unknown command");
    }

    public static void Frames(int count)
    {
        // Stops early once a quit is requested.
        for (int i = 0; i < count && !EngineHost.quitRequested; i++) EngineHost.RunFrame(FrameLength);
    }

    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>The active object of that name; "player" is the player's car.</summary>
    public static GameObject Find(string name)
    {
        // GameObject.Find sees only active objects; "player" instead follows the static player car
        // and throws the same error when there is none.
        GameObject go = name == "player" ? (Motorcycle_Controller.playerCar != null ? Motorcycle_Controller.playerCar.gameObject : null) : GameObject.Find(name);
        if (go == null) throw new ArgumentException("no active object " + name);
        return go;
    }

    static Type TypeNamed(string name)
    {
        foreach (Assembly a in new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly })
        {
            // Only the simple name is compared, and the game's assembly is searched first, so its
            // types win over engine types with the same name.
            Type t = a.GetTypes().FirstOrDefault(x => x.Name == name);
            if (t != null) return t;
        }
        throw new ArgumentException("no type " + name);
    }

    /// <summary>The first active T, or the T on OBJ when written OBJ/T.</summary>
    static object Instance(string spec, Type type)
    {
        int slash = spec.IndexOf('/');
        GameObject on = slash > 0 ? Find(spec.Substring(0, slash)) : null;
        foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            if (type.IsInstanceOfType(c) && (on == null || c.gameObject == on)) return c;
        throw new ArgumentException("no active " + type.Name);
    }

    static Type Split(string spec, out string typeSpec, out string member)
    {
        int dot = spec.LastIndexOf('.');
        // "player/CarMain.MainCamera" gives typeSpec "player/CarMain", member "MainCamera" and
        // type CarMain; text without a dot makes Substring throw.
        typeSpec = spec.Substring(0, dot);
        member = spec.Substring(dot + 1);
        return TypeNamed(typeSpec.Substring(typeSpec.IndexOf('/') + 1));
    }

    static MemberInfo Member(string spec, out object owner)
    {
        Type type = Split(spec, out string typeSpec, out string name);
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
        // A field is preferred over a property of the same name; FlattenHierarchy also finds
        // public statics declared on base types.
        MemberInfo member = (MemberInfo)type.GetField(name, flags) ?? type.GetProperty(name, flags);
        if (member == null) throw new ArgumentException("no member " + spec);
        bool isStatic = member is FieldInfo ? ((FieldInfo)member).IsStatic : ((PropertyInfo)member).GetGetMethod().IsStatic;
        owner = isStatic ? null : Instance(typeSpec, type);
        return member;
    }

    static string Call(string spec, string[] args)
    {
        Type type = Split(spec, out string typeSpec, out string name);
        // Picks the first public method with that name whose parameters beyond the given arguments
        // are all optional; among overloads, reflection's order decides.
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        if (method == null) throw new ArgumentException("no method " + spec);
        ParameterInfo[] ps = method.GetParameters();
        // Missing trailing arguments take their declared defaults.
        object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result = method.Invoke(method.IsStatic ? null : Instance(typeSpec, type), values);
        return method.ReturnType == typeof(void) ? null : Show(result);
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(Vector3))
        {
            // Vectors are written as three comma-separated numbers with no spaces, such as
            // 1,2.5,0, because spaces separate arguments.
            float[] v = text.Split(',').Select(Num).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
        // A GameObject is found by name; any other engine object type becomes the component of
        // that type on the named object, through Instance's OBJ/T form.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return type == typeof(GameObject) ? (object)Find(text) : Instance(text + "/" + type.Name, type);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        // The engine object's bool test is false for destroyed objects, so those print as "null"
        // just like a real null.
        if (value is UnityEngine.Object) return (UnityEngine.Object)value ? ((UnityEngine.Object)value).name : "null";
        if (value is float) return ((float)value).ToString(CultureInfo.InvariantCulture);
        return value == null ? "null" : value.ToString();
    }

    /// <summary>The loaded level, the active panels in order, the active labels and sprites.</summary>
    public static string Screenshot()
    {
        StringBuilder sb = new StringBuilder("level: " + Application.loadedLevelName + "\npanels:");
        if (GameManager.Instance != null)
            foreach (Transform panel in GameManager.Instance.RootUI.transform)
                if (panel.gameObject.activeSelf) sb.Append(" " + panel.name);
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            if (label.enabled) sb.Append("\nlabel " + label.name + ": " + label.text.Replace("\n", " | "));
        foreach (UISprite sprite in UnityEngine.Object.FindObjectsOfType<UISprite>())
            if (sprite.enabled) sb.Append("\nsprite " + sprite.name + ": " + sprite.spriteName + " at " + sprite.transform.localPosition);
        return sb.ToString();
    }
}
