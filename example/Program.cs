// The example that plays Unity's part: it builds the game's three scenes (0 connect, 1 login,
// 2 game) on the stand-in of Unity, runs about 30 frames a second, and takes the user's hands
// from standard input, one line a frame:
//   type NAME TEXT            the InputField on the GameObject NAME now holds TEXT
//   click CLASS.METHOD [ARG]  a button or dropdown wired to METHOD of the active CLASS is used
//   key K                     key K is pressed in the next frame
//   screen                    prints what the screen shows
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Scenes must be registered before anything runs: LoadScene(0) only marks the load, and scene
    /// 0 is built at the end of the first Engine.Frame. Input lines are applied on this thread
    /// between frames, so a line never runs while a script's Update does.
    /// </summary>
    public static void Main()
    {
        BuildScenes();
        SceneManager.LoadScene(0);
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so a background thread feeds the queue; CompleteAdding at the
        // end of input lets IsCompleted turn true once the queued lines are taken, which ends the
        // loop.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            Engine.Frame();
            // Waiting at most 33 ms for a line keeps frames at about 30 a second when no input
            // comes; a line that arrives is taken at once and applied before the next frame.
            if (!lines.TryTake(out string line, 33)) continue;
            // A failing line does not stop the loop; Invoke wraps what the called method throws in
            // a TargetInvocationException, so the inner exception's message is the one printed.
            try { Apply(line); }
            catch (Exception e) { Console.WriteLine("Não foi possível: " + line + " (" + (e.InnerException ?? e).Message + ")"); }
        }
    }

    static T Make<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    public static void BuildScenes()
    {
        Engine.RegisterScene(0, () => Make<ClientJogo>("ClientJogo").serverAddress = "127.0.0.1");
        Engine.RegisterScene(1, () =>
        {
            GameManager manager = Make<GameManager>("GameManager");
            manager.username = Make<InputField>("username");
            manager.password = Make<InputField>("password");
            // The object stays inactive while the component is added, so its Awake waits until
            // serverAddress is set and SetActive(true) awakes it.
            GameObject network = new GameObject("NetworkManager");
            network.SetActive(false);
            network.AddComponent<NetworkManager>().serverAddress = "127.0.0.1";
            network.SetActive(true);
        });
        Engine.RegisterScene(2, () =>
        {
            ResourcesUI ui = Make<ResourcesUI>("ResourcesUI");
            // Each public Text field of ResourcesUI gets its own Text, on an object named after
            // the field; the builder runs at the end of a frame, so every field is set before the
            // first Start.
            foreach (FieldInfo field in typeof(ResourcesUI).GetFields().Where(f => f.FieldType == typeof(Text)))
            {
                field.SetValue(ui, Make<Text>(field.Name));
            }
            IslandController controller = Make<IslandController>("IslandController");
            controller.forestPosition = new GameObject("forestPosition").transform;
            controller.forest5Prefab = new GameObject("forest5Prefab");
            controller.forest10Prefab = new GameObject("forest10Prefab");
            controller.forest5Prefab.SetActive(false);
            controller.forest10Prefab.SetActive(false);
            controller.textCommands = Make<Text>("textCommands");
            controller.betValueField = Make<InputField>("betValueField");
            controller.menu = Make<Dropdown>("menu");
            controller.menuIslands = Make<Dropdown>("menuIslands").gameObject;
            controller.menuIslands.SetActive(false);
        });
    }

    public static void Apply(string line)
    {
        // At most three parts, so TEXT or ARG keeps its spaces: "type username bob smith" gives
        // username and "bob smith"; an unknown first word does nothing.
        string[] words = line.Split(' ', 3);
        switch (words[0])
        {
            case "type":
                Engine.ActiveObjects.First(o => o.name == words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "click":
                string[] target = words[1].Split('.');
                // The first active component whose class name matches is used; a method with a
                // parameter gets ARG, parsed as a number when that parameter is an int, so "click
                // ResourcesUI.AddCommand hello" passes the string "hello".
                MonoBehaviour component = Engine.ActiveObjects.SelectMany(o => o.GetComponents<MonoBehaviour>())
                    .First(c => c.GetType().Name == target[0]);
                MethodInfo method = component.GetType().GetMethod(target[1]);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = parameters.Length == 0 ? null
                    : new[] { parameters[0].ParameterType == typeof(int) ? (object)int.Parse(words[2]) : words[2] };
                method.Invoke(component, args);
                break;
            case "key":
                Engine.Press(Enum.Parse<KeyCode>(words[1]));
                break;
            case "screen":
                Screen();
                break;
        }
    }

    static void Screen()
    {
        foreach (GameObject o in Engine.ActiveObjects)
        {
            // Text wins over InputField, then come the Dropdown's options joined by " | "; an
            // object with none of them prints an empty string.
            string shown = o.GetComponent<Text>()?.text ?? o.GetComponent<InputField>()?.text
                ?? string.Join(" | ", o.GetComponent<Dropdown>()?.options.Select(d => d.text) ?? new string[0]);
            Console.WriteLine("[" + o.name + "] " + shown);
        }
        foreach (string label in Engine.labels) Console.WriteLine("[label] " + label);
    }
}
