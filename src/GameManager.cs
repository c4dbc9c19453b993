/*
 * Runs one round of the neuron game. Awake turns the stored day into a Difficulty that sets health
 * and round length, Start builds a random network of neurons joined by connections, and Update
 * steps through an info-screen state machine before play begins. Once play starts, a coroutine
 * spawns signals at the starting neuron at shrinking intervals, mouse drags set a neuron's
 * preferred outgoing connection, and a countdown ends the round in a win. Health, the timer and
 * the static events are shared state that signals, screens and meters read or subscribe to.
 * ScreenShake and both result screens remove their event handlers in OnDestroy, because static
 * events outlive a scene reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read by Neuron, Signal and the UI scripts; it points at the manager of the
    /// scene that is currently loaded.
    /// </summary>
    public static GameManager instance;
    private void Awake()
    {
        instance = this;
        var day = PlayerPrefs.GetInt("day", 1);
        dayLabel.text = $"DAY {day}";
        // The serialized maxHealth and roundDuration are overwritten here from the day's
        // Difficulty.
        difficulty = GetDifficulty(day);
        maxHealth = difficulty.maxHealth;
        roundDuration = difficulty.roundTime;

        // Reset here because winning or losing sets the global timeScale to 0, and that value
        // carries into the reloaded scene.
        Time.timeScale = 1;
        mainCamera = Camera.main;
        canShowBubble = true;
        // Must come after the maxHealth assignment above, or health would start from the
        // serialized value.
        health = MaxHealth;
    }

    // Events
    public delegate void HealthLoss();
    /// <summary>
    /// Raised on every health loss. It is static so listeners can subscribe without holding a
    /// GameManager reference.
    /// </summary>
    public static event HealthLoss OnHealthLoss;
    public void SendHealthLossEvent()
    {
        if (OnHealthLoss != null)
        {
            OnHealthLoss();
        }
    }

    public delegate void HealthEmpty();
    public static event HealthEmpty OnHealthEmpty;
    /// <summary>
    /// Freezes scaled time before notifying, so signals, the timer and WaitForSeconds coroutines
    /// stop while the game-over screen is up.
    /// </summary>
    public void SendHealthEmptyEvent()
    {
        if (OnHealthEmpty != null)
        {
            Time.timeScale = 0;
            OnHealthEmpty();
        }
    }

    public delegate void GameWon();
    public static event GameWon OnGameWon;
    /// <summary>
    /// Besides pausing, advances the stored day so the next scene load starts a harder round.
    /// </summary>
    public void SendGameWonEvent()
    {
        if (OnGameWon != null)
        {
            Time.timeScale = 0;
            PlayerPrefs.SetInt("day", PlayerPrefs.GetInt("day", 1) + 1);
            OnGameWon();
        }
    }

    /// <summary>
    /// Thought-bubble lines; ShowBubble picks one at random.
    /// </summary>
    private string[] texts = new string[]
    {
        "Oh, that tree is amazing.",
        "Hey Eva, can I paint you?",
        "Yey, Gali is coming later on.",
        "Dogs are amazing!",
        "Maybe I will never be a good painter anyway.",
        "There must be only one race!",
        "I should write a book.",
        "Cats!",
    };

    public Neuron neuronPrefab;
    public NeuronConnection connectionPrefab;
    public Signal signalPrefab;
    public TextMeshProUGUI healthLabel;

    public int nodesCount;
    public float directionTime;
    public GameObject bubbleGO;
    public Canvas infoCanvas;
    /// <summary>
    /// Static so it survives scene reloads. The info screen is therefore shown only for the first
    /// round after launch.
    /// </summary>
    public static bool showInfo = true;

    [System.Serializable]
    public class ConnectionColors
    {
        public Color defaultColor;
        public Color positiveColor;
        public Color negativeColor;
        public Color spawnColor;
    }

    public ConnectionColors connectionColors;
    public TextMeshProUGUI dayLabel;
    public AudioSource music;

    private List<Neuron> neurons;
    /// <summary>
    /// Each connection is stored under both (a, b) and (b, a), so a lookup in either order finds
    /// the same object.
    /// </summary>
    private Dictionary<(Neuron, Neuron), NeuronConnection> connections;

    private Neuron startingNeuron;
    private Neuron positiveNeuron;
    private Neuron negativeNeuron;

    
    public bool canShowBubble;
    public Camera mainCamera;
    public Difficulty difficulty;
    private bool handleMouseDrag;
    private Vector2 clickPosition;
    /// <summary>
    /// Shown waits for a key, Hiding fades the canvas, WaitForInit starts play on the next frame,
    /// and Hidden is normal gameplay.
    /// </summary>
    enum InfoState
    {
        Shown, Hiding, Hidden, WaitForInit
    }
    private InfoState infoState;

    [SerializeField] private int maxHealth;
    private int health;

    [SerializeField] private float roundDuration;
    private float timeLeft;

    public int Health { get => health;}
    public int MaxHealth { get => maxHealth;}
    public float TimeLeft { get => timeLeft;}
    public float RoundDuration { get => roundDuration;}

    private void Start()
    {
        if (showInfo)
        {
            showInfo = false;
            infoCanvas.gameObject.SetActive(true);
            infoState = InfoState.Shown;
        }
        else
        {
            // Later rounds skip the info screen, and Update starts play on the first frame.
            infoState = InfoState.WaitForInit;
        }

        GenerateNetwork();
        timeLeft = RoundDuration;
    }

    private void Update()
    {
        // Keys 9 and 0 lower or raise the stored day within 0 to 10. The change only takes effect
        // on the next scene load, because Awake is where the day is read.
        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            PlayerPrefs.SetInt("day", Mathf.Clamp(PlayerPrefs.GetInt("day", 1) - 1, 0, 10));
        }
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            PlayerPrefs.SetInt("day", Mathf.Clamp(PlayerPrefs.GetInt("day", 1) + 1, 0, 10));
        }

        // Input, the win timer and the health key are processed only in the Hidden state, so
        // nothing counts down while the info screen is shown or fading.
        if(infoState == InfoState.Shown)
        {
            if (Input.anyKeyDown)
            {
                StartCoroutine(HideInfoScreen());
            }
        }
        else if(infoState == InfoState.WaitForInit)
        {
            // Runs once: the state changes to Hidden on this same frame, so the spawner and the
            // music each start a single time.
            StartCoroutine(SpawnSignal());
            infoState = InfoState.Hidden;
            music.Play();
        }
        else if (infoState == InfoState.Hidden)
        {
            HandleInput();
            CheckForWin();

            // Pressing 2 takes one point of health through the same path that a wrong exit or a
            // collision uses.
            if(Input.GetKeyDown("2"))
            {
                instance.DecreaseHealth();
            }
        }
        
    }

    /// <summary>
    /// Counts timeLeft down by scaled time. On the first frame it reaches zero, it is clamped and
    /// the win is raised once; later frames fail the TimeLeft &gt; 0 check.
    /// </summary>
    private void CheckForWin()
    {
        if (TimeLeft > 0)
        {
            timeLeft -= Time.deltaTime;

            if (TimeLeft <= 0)
            {
                timeLeft = 0;
                SendGameWonEvent();
            }
        }
    }

    /// <summary>
    /// Does nothing once health is 0, so further losses cannot go negative or raise events again.
    /// On the last point, HealthEmpty is raised first, then the label updates and HealthLoss
    /// follows.
    /// </summary>
    public void DecreaseHealth()
    {
        if (health > 0)
        {
            health--;

            if (health <= 0)
            {
                health = 0;
                SendHealthEmptyEvent();
            }
            healthLabel.text = string.Format("POSITIVITY: {0}", Health);
            SendHealthLossEvent();

        }
    }

    /// <summary>
    /// Waits half a second, then each cycle spawns a signal of random type at the starting neuron
    /// and cuts the wait by decay, down to minTime. On day 1 the waits are 3.85, 3.75 and so on,
    /// reaching 2.35 after 15 spawns and staying there. The loop stops only with the scene, or
    /// stalls while timeScale is 0.
    /// </summary>
    private IEnumerator SpawnSignal()
    {
        var waitTime = difficulty.waitTime;
        var decay = difficulty.decay;
        var minTime = difficulty.minTime;

        yield return new WaitForSeconds(0.5f);
        
        while (true) {
            var signal = Instantiate(signalPrefab);
            SignalType type = Random.Range(0, 2) == 0 ? 
                SignalType.Positive : SignalType.Negative;
            signal.Initialize(startingNeuron, type);

            yield return new WaitForSeconds(waitTime);
            waitTime = Mathf.Max(minTime, waitTime - decay);
        }
    }

    private void GenerateNetwork()
    {
        GenerateNeurons();
        GenerateConnections();
    }

    /// <summary>
    /// Needs nodesCount of at least 3, because indices 0, 1 and 2 become the start, the positive
    /// exit and the negative exit.
    /// </summary>
    private void GenerateNeurons()
    {
        neurons = new List<Neuron>();
        // Fixed spots for the three special neurons: top centre, right and left.
        Vector3[] fixedPositions = new Vector3[]
        {
            new Vector3(0,            2),
            new Vector3(3.5f, -0.5f),
            new Vector3(-3.5f, -0.5f)
        };
        for (int i = 0; i < nodesCount; i++)
        {
            // A random point in an ellipse centred at (0, 1) with radii 4.3 by 3.3. For the first
            // three neurons it is replaced by a fixed spot.
            Vector2 position = new Vector2(0, 1) + Vector2.Scale(Random.insideUnitCircle, new Vector2(4.3f, 3.3f));
            if(i < 3)
            {
                position = fixedPositions[i];
            }
            
            // Rerolls until the point is at least 1.3 units from every placed neuron. The fixed
            // spots are more than 4 units apart, so they pass on the first try.
            while(!IsValidNewPosition(position, neurons))
            {
                position = new Vector2(0, 1) +
                    Vector2.Scale(Random.insideUnitCircle, new Vector2(4.3f, 3.3f));
            }
            
            var neuron = Instantiate(neuronPrefab, position, Quaternion.identity);
            neuron.connectionColor = connectionColors.defaultColor;
            neurons.Add(neuron);
        }

        startingNeuron = neurons[0];
        startingNeuron.InitializeInitial();
        startingNeuron.connectionColor = connectionColors.spawnColor;

        positiveNeuron = neurons[1];
        positiveNeuron.InitializePositive();
        positiveNeuron.connectionColor = connectionColors.positiveColor;
        positiveNeuron.isExit = true;
        positiveNeuron.exitType = SignalType.Positive;

        negativeNeuron = neurons[2];
        negativeNeuron.InitializeNegative();
        negativeNeuron.connectionColor = connectionColors.negativeColor;
        negativeNeuron.isExit = true;
        negativeNeuron.exitType = SignalType.Negative;
    }

    /// <summary>
    /// Links each neuron to every other neuron within 2.5 units, or to its two nearest if fewer
    /// than two are that close. With at least three neurons, every neuron therefore ends up with at
    /// least two connections.
    /// </summary>
    private void GenerateConnections()
    {
        connections = new Dictionary<(Neuron, Neuron), NeuronConnection>();

        foreach (var neuron in neurons) {

            var others = neurons.Where(other => other != neuron && Vector2.Distance(neuron.transform.position, other.transform.position) < 2.5f).ToList();
            if(others.Count < 2)
            {
                others = neurons.Where(other => other != neuron).OrderBy(other => Vector2.Distance(neuron.transform.position, other.transform.position)).Take(2).ToList();
            }

            foreach (var other in others) {
                // Skips pairs already linked during the other neuron's pass, keeping one
                // connection per pair.
                if (!ConnectionExists(neuron, other)) {
                    CreateConnection(neuron, other);
                }
            }
        }
    }

    /// <summary>
    /// Rejects any point closer than 1.3 units to an existing neuron; an empty list accepts any
    /// point.
    /// </summary>
    private bool IsValidNewPosition(Vector2 position, List<Neuron> neurons)
    {
        foreach (var n in neurons)
        {
            var stepSize = 1.3f;
            var distance = (position - (Vector2)n.transform.position).magnitude;
            if (distance < stepSize)
            {
                return false;
            }
        }

        return true;
    }

    private bool ConnectionExists(Neuron from, Neuron to) {
        return connections.ContainsKey((from, to)) ||
            connections.ContainsKey((to, from));
    }

    /// <summary>
    /// Registers one connection under both key orders and in both neurons' lists, then sets its
    /// ends. Initialize reads both neurons' connectionColor, which GenerateNeurons has already set.
    /// </summary>
    private void CreateConnection(Neuron neuron, Neuron other)
    {
        var connection = Instantiate(connectionPrefab);
        connections.Add((neuron, other), connection);
        connections.Add((other, neuron), connection);
        neuron.connections.Add(connection);
        other.connections.Add(connection);

        connection.Initialize(neuron, other);
    }

    /// <summary>
    /// A press records the world-space start point, and the gesture is resolved on a later frame,
    /// either while held or on release. While held, the pointer must move more than 1 unit; on
    /// release, more than 0.3 is enough, so quick short flicks still count. Shorter moves resolve
    /// nothing until the next press resets the start point.
    /// </summary>
    private void HandleInput()
    {
        if(Input.GetMouseButtonDown(0))
        {
            //Capture click position
            clickPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            handleMouseDrag = true;
        }

        bool mouseButtonReleased = Input.GetMouseButtonUp(0);
        if (handleMouseDrag && (Input.GetMouseButton(0) || mouseButtonReleased))
        {
            //Handle the mouse release for cases where they quickly click & drag and release
            //Capture drag position
            Vector2 dragPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            //Distance moved to determine if we dragged or just clicked
            Vector2 distMoved = dragPosition - clickPosition;

            //for clicks, use constant greater than 1
            if ((distMoved.magnitude <= 1) && (!mouseButtonReleased || (distMoved.magnitude <= 0.3)))
                return;

            // Cleared so that one drag sets at most one direction.
            handleMouseDrag = false;

            // The neuron nearest the press point is the one being steered; the two exits cannot be
            // steered.
            var neuron = neurons.OrderBy(n => Vector2.Distance(n.transform.position, clickPosition)).First();
            if(neuron == negativeNeuron || neuron == positiveNeuron)
            {
                return;
            }

            var direction = dragPosition - clickPosition;
            // Starts above the largest possible angle of 180, so the first connection always
            // becomes the candidate. A neuron with no connections passes null, which hides its
            // arrow.
            float angle = 360;
            NeuronConnection closestConnection = null;
            foreach(var connection in neuron.connections)
            {
                var connectedNeuronDir = (connection.to.transform.position - connection.from.transform.position);
                // Flips the vector when this neuron is the 'to' end, so it always points away from
                // the dragged neuron. For example, dragging right picks the connection whose
                // neighbour lies furthest to the right in angle.
                if(neuron == connection.to)
                {
                    connectedNeuronDir = -connectedNeuronDir;
                }
                var angleDif = Vector2.Angle(direction, connectedNeuronDir);
                if(angleDif < angle)
                {
                    angle = angleDif;
                    closestConnection = connection;
                }
            }
            neuron.InitializeDirection(closestConnection);
        }
    }

    public void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Only one bubble appears at a time: each shows for 10 s, then 5 s must pass before another
    /// can start.
    /// </summary>
    public void ShowBubble()
    {
        if (canShowBubble)
        {
            canShowBubble = false;
            var text = texts[Random.Range(0, texts.Length)];
            StartCoroutine(ShowBubbleEnum(text));
        }
    }

    private IEnumerator ShowBubbleEnum(string text)
    {
        bubbleGO.GetComponentInChildren<TextMeshProUGUI>().text = text;
        bubbleGO.SetActive(true);
        yield return new WaitForSeconds(10);
        bubbleGO.SetActive(false);
        yield return new WaitForSeconds(5);
        canShowBubble = true;
    }

    /// <summary>
    /// Fades the info canvas alpha from 1 to 0 over one second, with Lerp clamping once dt passes
    /// 1. It then hides the canvas and hands over to WaitForInit.
    /// </summary>
    private IEnumerator HideInfoScreen()
    {
        infoState = InfoState.Hiding;
        var cg = infoCanvas.GetComponent<CanvasGroup>();
        var time = 1f;
        var dt = 0f;
        while(dt < time)
        {
            dt += Time.deltaTime;
            cg.alpha = Mathf.Lerp(1, 0, dt);
            yield return null;
        }
        infoCanvas.gameObject.SetActive(false);
        infoState = InfoState.WaitForInit;
    }

    /// <summary>
    /// Per-round settings built by GetDifficulty: health, first spawn interval, per-spawn decrease,
    /// minimum interval and round length in seconds.
    /// </summary>
    public class Difficulty
    {
        public int maxHealth;
        public float waitTime;
        public float decay;
        public float minTime;
        public float roundTime;
    }

    /// <summary>
    /// The day scales the round. roundTime is 55 + 5·day, the spawn wait eases from 4 toward 2.5,
    /// and its floor eases from 2.5 toward 1 as the day goes from 0 to 10. Day 1 gives 60 s, wait
    /// 3.85 and floor 2.35; day 10 gives 105 s, wait 2.5 and floor 1. Lerp clamps, so past day 10
    /// only the round time keeps growing.
    /// </summary>
    private Difficulty GetDifficulty(int day)
    {
        Difficulty difficulty = new Difficulty();
        difficulty.roundTime = 55 + day * 5;
        difficulty.maxHealth = 4;
        difficulty.waitTime = Mathf.Lerp(4, 2.5f, day / 10f);
        difficulty.minTime = Mathf.Lerp(2.5f, 1f, day / 10f);
        difficulty.decay = 0.1f;
        return difficulty;
    }
}
