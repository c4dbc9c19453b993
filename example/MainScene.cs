using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The scene "Main" as the editor would hold it.
public static class MainScene
{
    public static void Build()
    {
        var camera = Make<Camera>("Main Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        var shake = camera.gameObject.AddComponent<ScreenShake>();
        Set(shake, "minStrength", 0.1f);
        Set(shake, "maxStrength", 0.3f);
        Set(shake, "dampingSpeed", 1f);

        // Prefabs sit under an inactive holder, as assets get no messages.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var neuron = Make<Neuron>("Neuron", prefabs);
        var wobble = neuron.gameObject.AddComponent<Wobble>();
        wobble.distance = 0.1f;
        wobble.speed = 0.1f;
        neuron.spriteRenderer = Make<SpriteRenderer>("Sprite", neuron.gameObject);
        neuron.arrowRenderer = Make<SpriteRenderer>("Arrow", neuron.gameObject, false);
        neuron.arrowTransform = neuron.arrowRenderer.transform;
        neuron.input = new Sprite { name = "input" };
        neuron.positive = new Sprite { name = "positive" };
        neuron.negative = new Sprite { name = "negative" };
        var connection = Make<NeuronConnection>("NeuronConnection", prefabs);
        connection.lineRenderer = connection.gameObject.AddComponent<LineRenderer>();
        var signal = Make<Signal>("Signal", prefabs);
        signal.spriteRenderer = signal.gameObject.AddComponent<SpriteRenderer>();
        signal.gameObject.AddComponent<Collider2D>().radius = 0.15f;

        var canvas = new GameObject("Canvas");
        var game = Make<GameManager>("GameManager");
        game.nodesCount = 12;
        game.directionTime = 5;
        game.neuronPrefab = neuron;
        game.connectionPrefab = connection;
        game.signalPrefab = signal;
        game.healthLabel = Make<TextMeshProUGUI>("PositivityLabel", canvas);
        game.healthLabel.text = "POSITIVITY: 4";
        game.dayLabel = Make<TextMeshProUGUI>("DayLabel", canvas);
        game.bubbleGO = new GameObject("Bubble");
        game.bubbleGO.SetActive(false);
        game.bubbleGO.transform.SetParent(canvas.transform);
        Make<TextMeshProUGUI>("Text", game.bubbleGO);
        game.infoCanvas = Make<Canvas>("InfoCanvas", null, false);
        game.infoCanvas.gameObject.AddComponent<CanvasGroup>();
        game.connectionColors = new GameManager.ConnectionColors
        {
            defaultColor = new Color(1, 1, 1, 1),
            positiveColor = Color.blue,
            negativeColor = Color.red,
            spawnColor = new Color(1, 1, 0, 1),
        };
        game.music = game.gameObject.AddComponent<AudioSource>();

        var gameOver = Make<UI_GameOverScreen>("GameOverScreen", canvas);
        Set(gameOver, "screen", Make<Image>("Panel", gameOver.gameObject, false).gameObject);
        var gameWon = Make<UI_GameWonScreen>("GameWonScreen", canvas);
        var wonPanel = Make<Image>("Panel", gameWon.gameObject, false).gameObject;
        Set(gameWon, "screen", wonPanel);
        gameWon.label = Make<TextMeshProUGUI>("Quote", wonPanel);
        var hand = Make<UI_HandMeter>("HandMeter", canvas);
        hand.handSprites = new Sprite[5];
        for (int i = 0; i < hand.handSprites.Length; i++)
        {
            hand.handSprites[i] = new Sprite { name = $"hand {i}" };
        }
        Set(hand, "handImage", Make<Image>("Hand", hand.gameObject));
        var timer = Make<UI_PlayTimeMeter>("PlayTimeMeter", canvas);
        Set(timer, "timer", Make<Image>("Timer", timer.gameObject));
    }

    static T Make<T>(string name, GameObject parent = null, bool active = true) where T : Component, new()
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent?.transform);
        gameObject.SetActive(active);
        return gameObject.AddComponent<T>();
    }

    // A field by name, private ones too, as the engine's loader reaches serialized fields.
    public static FieldInfo Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    static void Set(object target, string name, object value)
    {
        Field(target, name).SetValue(target, value);
    }
}
