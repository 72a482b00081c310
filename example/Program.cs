/*
 * Runs a text-driven session of the game. Main resets the host, registers the scenes and loads
 * scene 0, then Run reads commands from a reader until the input ends or the game asks to quit.
 * Each non-blank line is split on spaces, echoed, and handed to Execute. Execute either drives
 * input on Host (waits, keys, mouse and pointer events) or calls the reflection helpers Send and
 * SetMember, and Show prints a text snapshot of the camera, player, enemies and UI. A malformed
 * command prints a message, and the loop goes on to the next line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part: loads the first scene and runs the game at 60 frames a second of game time,
/// driven by commands read one a line from standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // UTF-8 output lets the Cyrillic names and texts set by the scenes print as written.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // Order matters: the host is reset before the scenes are registered, and scene 0
        // (MainMenu, as registered in Scenes.Register) is loaded before any command runs.
        Host.Reset();
        Scenes.Register();
        Host.LoadScene(0);
        Run(Console.In, Console.Out);
    }

    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        // QuitRequested is checked before each read, so a quit caused by the previous command
        // stops the loop without reading more input; a null line means the input has ended.
        while (!Host.QuitRequested && (line = input.ReadLine()) != null)
        {
            // Empty entries are dropped, so "  press   Space " gives the words press and Space and
            // is echoed as "> press Space"; blank lines and lines starting with # are skipped
            // without an echo.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            output.WriteLine("> " + string.Join(" ", words));
            try
            {
                // Parse failures, missing words (words[1] on a one-word line throws
                // IndexOutOfRangeException) and conversion or member errors print Bad command, and
                // the loop continues; any other exception leaves Run.
                Execute(words, output);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException ||
                                      e is MissingMemberException || e is InvalidCastException || e is OverflowException)
            {
                output.WriteLine($"Bad command: {e.Message}");
            }
        }
        if (Host.QuitRequested) output.WriteLine("Application.Quit: the game ends");
    }

    private static void Execute(string[] words, TextWriter output)
    {
        switch (words[0])
        {
            // Numbers use the invariant culture, so "wait 0.5" passes 0.5 whatever the system
            // locale; key names ignore case, so "press space" gives KeyCode.Space.
            case "wait": Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "press": Host.Press(Enum.Parse<KeyCode>(words[1], true)); break;
            case "hold": Host.KeyDown(Enum.Parse<KeyCode>(words[1], true)); break;
            case "release": Host.KeyUp(Enum.Parse<KeyCode>(words[1], true)); break;
            case "mouse":
                Host.SetMouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "click":
            case "hover":
            case "leave":
                // Maps the command to the pointer event kind: click stays click, hover becomes
                // enter and leave becomes exit.
                string kind = words[0] == "click" ? "click" : words[0] == "hover" ? "enter" : "exit";
                // A false result from Host.Pointer is reported as a missing object.
                if (!Host.Pointer(words[1], kind)) output.WriteLine($"No object named {words[1]}");
                break;
            case "send": Send(words, output); break;
            case "set": SetMember(words, output); break;
            case "show": Show(output); break;
            default: output.WriteLine($"Unknown command: {words[0]}"); break;
        }
    }

    /// <summary>Calls a method on the object's scripts, as an event wired in a scene does.</summary>
    private static void Send(string[] words, TextWriter output)
    {
        GameObject target = Host.Find(words[1], true);
        if (target == null)
        {
            output.WriteLine($"No object named {words[1]}");
            return;
        }
        // Scripts are tried in GetComponents order, and only the first with an instance method of
        // that name, public or not, is called; the return after the call skips the rest.
        foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = script.GetType().GetMethod(words[2], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) continue;
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // Extra words fill the parameters left to right, converted with the invariant
                // culture, so for a float parameter "2.5" gives 2.5f; a parameter with no word
                // gets its DefaultValue. A failed conversion throws one of the exceptions Run
                // filters, so it is reported as a bad command.
                arguments[i] = words.Length > 3 + i
                    ? Convert.ChangeType(words[3 + i], parameters[i].ParameterType, CultureInfo.InvariantCulture)
                    : parameters[i].DefaultValue;
            }
            try
            {
                method.Invoke(script, arguments);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the called method arrives wrapped in
                // TargetInvocationException; its inner exception is printed, and the command still
                // counts as handled.
                output.WriteLine($"Exception in {method.Name}: {e.InnerException}");
            }
            return;
        }
        output.WriteLine($"No method {words[2]} on {words[1]}");
    }

    /// <summary>Sets a field or property of a component on the object, as the inspector does.</summary>
    private static void SetMember(string[] words, TextWriter output)
    {
        GameObject target = Host.Find(words[1], true);
        // With no object, the loop runs over an empty array and falls through to the message.
        // Otherwise components are tried in order: a MissingMemberException from Host.Set moves on
        // to the next one, and the first that takes the value ends the command.
        foreach (Component component in target != null ? target.GetComponents<Component>() : new Component[0])
        {
            try
            {
                Host.Set(component, words[2], words[3]);
                return;
            }
            catch (MissingMemberException)
            {
            }
        }
        output.WriteLine(target == null ? $"No object named {words[1]}" : $"No member {words[2]} on {words[1]}");
    }

    /// <summary>Prints the screen as text.</summary>
    private static void Show(TextWriter output)
    {
        Camera camera = Camera.main;
        // The header shows the active scene name, Time.time and Time.timeScale to two decimals,
        // plus the main camera's position when there is one.
        output.WriteLine($"--- scene {SceneManager.GetActiveScene().name}, time {Time.time:F2} s, time scale {Time.timeScale:F2}" +
                         (camera != null ? $", camera at {camera.transform.position}" : ""));
        VirusController virus = Object.FindObjectOfType<VirusController>();
        if (virus != null)
        {
            output.WriteLine($"player at {virus.transform.position}, health {virus.CurrentHealth}/{virus.MaxHealth}");
        }
        int alive = 0;
        string positions = "";
        foreach (EnemyController enemy in Object.FindObjectsOfType<EnemyController>())
        {
            // Only enemies whose IsAlive is still true are counted, so one that has died but is
            // still found is left out; all positions follow a single "at".
            if (!enemy.IsAlive) continue;
            alive++;
            positions += " " + enemy.transform.position;
        }
        output.WriteLine($"enemies alive: {alive}{(alive > 0 ? " at" + positions : "")}");
        foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>())
        {
            // Blank texts are skipped, and line breaks become " | " so each text stays on one
            // output line.
            if (text.text.Trim().Length > 0) output.WriteLine($"text {text.name}: {text.text.Trim().Replace("\n", " | ")}");
        }
        foreach (Slider slider in Object.FindObjectsOfType<Slider>())
        {
            output.WriteLine($"slider {slider.name}: {slider.value:F2}");
        }
        foreach (string label in Host.GuiLabels)
        {
            output.WriteLine($"gui: {label.Replace("\n", " | ")}");
        }
    }
}
