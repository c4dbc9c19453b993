using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The host's part: loads "Main", runs frames of 1/60 s, turns typed commands into input and
// prints what the screen would show.
public static class Host
{
    const string Usage = "commands, one a line: wait S | key K | drag X1 Y1 X2 Y2 | click | quit";
    static GameManager shown;
    static Vector3[] origins;

    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(Run(line) ? Status() : Usage);
        }
    }

    public static void Start()
    {
        Engine.Register("Main", MainScene.Build);
        SceneManager.LoadScene("Main");
        Frame();
    }

    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : float.NaN).ToArray();
        switch (words.FirstOrDefault())
        {
            case "wait" when numbers.Length == 1 && numbers[0] >= 0:
                Wait(numbers[0]);
                return true;
            case "key" when words.Length == 2:
                Key(words[1]);
                return true;
            case "drag" when numbers.Length == 4 && !numbers.Any(float.IsNaN):
                Drag(numbers[0], numbers[1], numbers[2], numbers[3]);
                return true;
            case "click" when words.Length == 1:
                Press(Input.mousePosition, true);
                Press(Input.mousePosition, false);
                return true;
            default:
                return false;
        }
    }

    public static void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Frame();
        }
    }

    public static void Key(string key)
    {
        Input.SetKey(key, true);
        Frame();
        Input.SetKey(key, false);
        Frame();
    }

    // World points; the camera at rest maps them to pixels, 108 to a unit.
    public static void Drag(float x1, float y1, float x2, float y2)
    {
        Press(new Vector3(960 + x1 * 108, 540 + y1 * 108), true);
        Press(new Vector3(960 + x2 * 108, 540 + y2 * 108), true);
        Press(Input.mousePosition, false);
    }

    static void Press(Vector3 pixels, bool down)
    {
        Input.SetMouse(pixels, down);
        Frame();
    }

    static void Frame()
    {
        Engine.Frame();
        // A load is shown with its first frame, where the network is made.
        if (shown != GameManager.instance)
        {
            Engine.Frame();
            shown = GameManager.instance;
            origins = Object.FindObjectsOfType<Neuron>().Select(n => n.transform.position).ToArray();
            Console.WriteLine(Network());
        }
    }

    static string Network()
    {
        var neurons = Object.FindObjectsOfType<Neuron>().ToList();
        return string.Join("\n", neurons.Select((n, i) => $"neuron {i} {Kind(n)} at {Point(n.transform.position)} links "
            + string.Join(" ", n.connections.Select(c => neurons.IndexOf(Other(c, n))))));
    }

    public static string Status()
    {
        var game = GameManager.instance;
        var neurons = Object.FindObjectsOfType<Neuron>().ToList();
        var signals = Object.FindObjectsOfType<Signal>();
        var arrows = neurons.Where(n => n.arrowTransform.gameObject.activeSelf).Select(n => $"{neurons.IndexOf(n)}->"
            + neurons.IndexOf(Other(n.preferredConnection, n))
            + (n.arrowRenderer.color.a < 1 ? " blinking" : ""));
        var drift = neurons.Select((n, i) => Vector2.Distance(n.transform.position, origins[i]));
        var gameWon = Object.FindObjectsOfType<UI_GameWonScreen>()[0];
        var parts = new[]
        {
            game.dayLabel.text,
            game.healthLabel.text,
            $"time {game.TimeLeft:0.0} (meter {Get<Image>(Object.FindObjectsOfType<UI_PlayTimeMeter>()[0], "timer").fillAmount:0.00})",
            "signals" + string.Concat(signals.Select(s => (s.spriteRenderer.color.b > 0 ? " +" : " -") + Point(s.transform.position))),
            $"links +{Object.FindObjectsOfType<NeuronConnection>().Sum(c => c.speed - 0.5f):0.00}",
            $"wobble {drift.DefaultIfEmpty().Max():0.00}",
            "arrows " + (arrows.Any() ? string.Join(", ", arrows) : "none"),
            Get<Image>(Object.FindObjectsOfType<UI_HandMeter>()[0], "handImage").sprite?.name,
            game.mainCamera.transform.localPosition != new Vector3(0, 0, -10) ? "shaking" : null,
            game.music.isPlaying ? "music" : null,
            game.infoCanvas.gameObject.activeSelf ? $"info (alpha {game.infoCanvas.GetComponent<CanvasGroup>().alpha:0.00})" : null,
            game.bubbleGO.activeSelf ? $"bubble \"{game.bubbleGO.GetComponentInChildren<TMPro.TextMeshProUGUI>().text}\"" : null,
            gameWon.label.gameObject.activeInHierarchy ? $"won {gameWon.label.text}" : null,
            Get<GameObject>(Object.FindObjectsOfType<UI_GameOverScreen>()[0], "screen").activeSelf ? "game over" : null,
        };
        return string.Join(" | ", parts.Where(p => p != null));
    }

    public static Neuron Other(NeuronConnection link, Neuron end)
    {
        return link.from == end ? link.to : link.from;
    }

    static string Kind(Neuron neuron)
    {
        return neuron.isExit ? $"{neuron.exitType} exit".ToLower() : neuron.spriteRenderer.sprite == neuron.input ? "start" : "neuron";
    }

    static string Point(Vector3 p)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", p.x, p.y);
    }

    static T Get<T>(object target, string name)
    {
        return (T)MainScene.Field(target, name).GetValue(target);
    }
}
