/*
 * A signal travels from neuron to neuron along connections until it reaches an exit. At each
 * neuron it follows the preferred connection or a random one, which is how the player routes
 * signals by setting directions. Reaching an exit of the other type, or colliding with a signal of
 * the other type, costs one health.
 */
using UnityEngine;

public enum SignalType
{
    Positive,
    Negative,
}

public class Signal : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    private float speed;
    private SignalType type;
    private Neuron targetNeuron;
    private NeuronConnection connection;
    private bool collisionHandled;

    public void Initialize(Neuron startingNeuron, SignalType type)
    {
        this.type = type;
        // Positive signals show blue, negative signals red.
        spriteRenderer.color = type == SignalType.Positive ? Color.blue : Color.red;
        UpdateTarget(startingNeuron);
    }

    private void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, targetNeuron.transform.position, speed * Time.deltaTime);
        // MoveTowards lands exactly on the target, so the equality check fires on arrival.
        if(transform.position == targetNeuron.transform.position)
        {
            // Each arrival makes later signals on this connection faster; a signal keeps the speed
            // it had when it chose the connection.
            connection.speed += 0.05f;
            if(targetNeuron.isExit)
            {
                if(targetNeuron.exitType != type)
                {
                    GameManager.instance.DecreaseHealth();
                }

                Destroy(this.gameObject);
                GameManager.instance.ShowBubble();
            }
            UpdateTarget(targetNeuron);
        }
    }

    /// <summary>
    /// Picks the next connection at the given neuron: its preference if one is set, otherwise a
    /// random one. An expired preference still steers this signal and is then cleared. Speed is
    /// copied from the connection at this moment.
    /// </summary>
    private void UpdateTarget(Neuron startingNeuron)
    {
        transform.position = startingNeuron.transform.position;
        var connection = startingNeuron.preferredConnection ??
            startingNeuron.connections[Random.Range(0, startingNeuron.connections.Count)];

        if (startingNeuron.connectionTime <= 0)
        {
            startingNeuron.InitializeDirection(null);
        }
        this.connection = connection;

        speed = connection.speed;
        targetNeuron = startingNeuron == connection.from ? connection.to : connection.from;
    }

    /// <summary>
    /// Both signals in an opposite-type pair receive the trigger. The first to run costs one health
    /// and marks the other, so the pair costs one point in total, and both are destroyed.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        var otherSignal = other.GetComponent<Signal>();
        if(otherSignal.type != type)
        {
            if(!collisionHandled)
            {
                GameManager.instance.DecreaseHealth();
                otherSignal.collisionHandled = true;
            }
            Destroy(this.gameObject);
        }
    }
}
