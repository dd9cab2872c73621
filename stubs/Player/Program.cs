// Stand-in for the Unity player (see README.md): does the player's part and no more. It runs the
// [RuntimeInitializeOnLoadMethod] methods in Unity's order, builds the objects the scene would hold
// (AppEntryPoint with its serialized components, the canvases, the cameras and blank base materials;
// no views, whose wiring only the scene holds) and the Localization settings' locales, runs the
// lifecycle and the frame loop until the program quits, and turns each typed line into a key
// press: a KeyCode name (F1, Escape, LeftArrow, Mouse0...) is held down for one frame; "quit" closes the window.
// The command line reaches the program as its own (Environment.GetCommandLineArgs).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Talmero.App;
using UnityEngine;

public static class Program
{
    private const int CameraCount = 7;
    private const int MaxDepth = 6;

    private static readonly Assembly Game = typeof(AppEntryPoint).Assembly;
    private static readonly ConcurrentQueue<string> Typed = new ConcurrentQueue<string>();
    private static readonly Dictionary<Type, Component> TopObjects = new Dictionary<Type, Component>();

    public static int Main(string[] args)
    {
        SynchronizationContext.SetSynchronizationContext(FrameLoop.MainThreadContext);
        // The [RuntimeInitializeOnLoadMethod] methods by load type, in the order the assembly lists them.
        var loadMethods = Game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Select(method => (method, attribute: method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
            .Where(m => m.attribute != null)
            .ToLookup(m => m.attribute.loadType, m => m.method);
        foreach (var loadType in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                     RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
        {
            RunLoadMethods(loadMethods, loadType);
        }

        // The project's Localization settings hold the program's locales: those the theme panel
        // offers, the configuration's default and the one the start picks for the system language.
        var offered = ((string localeKey, string locale)[])typeof(ThemePanelViewModel).GetField("SupportedLanguages", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var startLocale = (string)typeof(AppEntryPoint).GetMethod("GetLanguageString", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        foreach (var code in offered.Select(l => l.locale).Append(Talmero.App.Logic.TalmeroLocale.KR).Append(startLocale).Distinct())
            UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales.Add(new UnityEngine.Localization.Locale { Identifier = code });

        var entry = Build(typeof(AppEntryPoint), nameof(AppEntryPoint), null, 0);
        entry.gameObject.SetActive(true);
        RunLoadMethods(loadMethods, RuntimeInitializeLoadType.AfterSceneLoad);

        new Thread(ReadInput) { IsBackground = true }.Start();
        KeyCode? held = null;
        while (!Application.isQuitting)
        {
            if (held != null)
            {
                Input.SimulateKeyUp(held.Value);
                held = null;
            }
            else if (Typed.TryDequeue(out var line))
            {
                if (line.Equals("quit", StringComparison.OrdinalIgnoreCase))
                    Application.Quit();
                else if (Enum.TryParse(line, true, out KeyCode key))
                    Input.SimulateKeyDown((held = key).Value);
                else
                    Console.Error.WriteLine($"Player: no key named '{line}'");
            }
            FrameLoop.RunFrame();
            Thread.Sleep(1000 / 60);
        }
        return 0;
    }

    private static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0) Typed.Enqueue(line.Trim());
        }
    }

    private static void RunLoadMethods(ILookup<RuntimeInitializeLoadType, MethodInfo> loadMethods, RuntimeInitializeLoadType loadType)
    {
        foreach (var method in loadMethods[loadType])
            method.Invoke(null, null);
    }

    /// <summary>
    /// An inactive object with the component, its serialized component fields filled with objects
    /// built the same way under it; activating it later wakes them all.
    /// </summary>
    private static Component Build(Type type, string name, Transform parent, int depth)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        var component = go.AddComponent(type);
        var fields = SerializedFields(type).ToList();
        if (depth == 0)
        {
            // The scene's top objects (those AppEntryPoint holds) are one each and exist before
            // any is filled: a deeper field of the same type refers to that object, as the render
            // manager's material provider does.
            foreach (var field in fields.Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
            {
                var top = new GameObject(field.Name);
                top.SetActive(false);
                top.transform.SetParent(go.transform);
                TopObjects[field.FieldType] = top.AddComponent(field.FieldType);
            }
        }
        foreach (var field in fields)
        {
            if (depth == 0 && TopObjects.TryGetValue(field.FieldType, out var top))
            {
                field.SetValue(component, top);
                foreach (var inner in SerializedFields(field.FieldType))
                    Fill(top, inner, top.transform, 1);
                top.gameObject.SetActive(true);
            }
            else if (depth < MaxDepth)
            {
                Fill(component, field, go.transform, depth);
            }
        }
        if (parent != null) go.SetActive(true);
        return component;
    }

    private static Component RequiredSibling(Component owner, Type type)
    {
        var required = type.GetCustomAttributes<RequireComponent>(true).SelectMany(r => new[] { r.m_Type0, r.m_Type1, r.m_Type2 }).Where(t => t != null).ToList();
        return SerializedFields(owner.GetType()).Select(f => f.GetValue(owner) as Component)
            .FirstOrDefault(c => c != null && required.Any(r => r.IsInstanceOfType(c)));
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null)
                    yield return field;
            }
        }
    }

    private static void Fill(Component owner, FieldInfo field, Transform parent, int depth)
    {
        var type = field.FieldType;
        if (field.GetValue(owner) is UnityEngine.Object) return;
        if (typeof(TalmeroView).IsAssignableFrom(type))
        {
            // A view's own wiring (its texts, buttons, layouts and prefabs) is what only the scene
            // holds, so views are left out: the canvases run without them.
            return;
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            if (type == typeof(Transform))
                field.SetValue(owner, parent);
            else if (TopObjects.TryGetValue(type, out var top))
                field.SetValue(owner, top);
            else if (RequiredSibling(owner, type) is Component sibling)
            {
                // A component that requires one its owner already holds sits on that object, as a
                // camera's orbit controller sits on the camera.
                var added = sibling.gameObject.AddComponent(type);
                foreach (var inner in SerializedFields(type))
                    Fill(added, inner, sibling.transform, depth + 1);
                field.SetValue(owner, added);
            }
            else
                field.SetValue(owner, Build(type, field.Name, parent, depth + 1));
        }
        else if (type == typeof(GameObject))
        {
            // A prefab or child the scene would hold: a blank object.
            var blank = new GameObject(field.Name);
            blank.SetActive(false);
            blank.transform.SetParent(parent);
            field.SetValue(owner, blank);
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
            && (typeof(Component).IsAssignableFrom(type.GetGenericArguments()[0]) || type.GetGenericArguments()[0] == typeof(Talmero.App.Render.MaterialEntry)))
        {
            var element = type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(type);
            if (element == typeof(TalmeroUnityCameraComponent))
            {
                // The scene's cameras, orthographic: the code uses camera indices 0 to 6.
                for (int i = 0; i < CameraCount; i++)
                {
                    var camera = (TalmeroUnityCameraComponent)Build(element, "Camera" + i, parent, depth + 1);
                    foreach (var inner in camera.GetComponentsInChildren<Camera>(true)) inner.orthographic = true;
                    list.Add(camera);
                }
            }
            else if (element == typeof(Talmero.App.Render.MaterialEntry))
            {
                // The scene's base materials: a blank one under each name the program asks the
                // material handler for: the material factory's names, the attachment previews'
                // (AttachController), and those the wireframe, volume and preview objects name.
                var name = Game.GetType("MaterialFactory").GetMethod("GetMaterialName", BindingFlags.Static | BindingFlags.NonPublic);
                var names = Enum.GetValues(typeof(Talmero.App.Logic.MaterialType)).Cast<object>().Select(t => (string)name.Invoke(null, new[] { t }))
                    .Concat(new[] { StringTables.StringTable.GetString22(), StringTables.StringTable.GetString23(), "MeshWireframe", "VolumeRaymarch", "MeshBase" });
                foreach (var materialName in names.Distinct())
                    list.Add(new Talmero.App.Render.MaterialEntry { name = materialName, material = Resources.Load<Material>(materialName) });
            }
            else if (element.IsAbstract)
            {
                // The canvas manager lists every canvas the program declares.
                foreach (var concrete in Game.GetTypes().Where(t => element.IsAssignableFrom(t) && !t.IsAbstract))
                    list.Add(Build(concrete, concrete.Name, parent, depth + 1));
            }
            field.SetValue(owner, list);
        }
        else if (field.GetValue(owner) == null)
        {
            // Unity's serializer leaves no serialized list, array, string or plain class null.
            if (type == typeof(string)) field.SetValue(owner, string.Empty);
            else if (type.IsArray) field.SetValue(owner, Array.CreateInstance(type.GetElementType(), 0));
            else if ((type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null))
                field.SetValue(owner, Activator.CreateInstance(type));
        }
    }
}
