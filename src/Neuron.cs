/*
 * A network node that shows a sprite for its role, holds its connections and an optional preferred
 * outgoing connection, and grows when the mouse is near. InitializeDirection sets the preference
 * and points the arrow. Update counts the preference's time down and blinks the arrow once it
 * expires, while arriving signals read the preference and clear it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Neuron : MonoBehaviour
{
    public Sprite positive;
    public Sprite negative;
    public Sprite input;
    public Transform arrowTransform;
    
    public SpriteRenderer arrowRenderer;
    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Filled by GameManager.CreateConnection; created in Awake so it exists before the network is
    /// generated.
    /// </summary>
    public List<NeuronConnection> connections;
    public NeuronConnection preferredConnection;
    public float connectionTime;
    public bool isExit = false;
    public SignalType exitType;
    public Color connectionColor;

    private void Awake()
    {
        connections = new List<NeuronConnection>();
    }

    private void Update()
    {
        if(preferredConnection != null) {
            connectionTime -= Time.deltaTime;

            // After expiry the preference is kept. The arrow alpha comes from PingPong of
            // |connectionTime|·4, fading out and back in every 0.5 s until a signal clears the
            // preference.
            if(connectionTime < 0)
            {
                var c = arrowRenderer.color;
                c.a = Mathf.PingPong(Mathf.Abs(connectionTime) * 4, 1);
                arrowRenderer.color = c;
            }
        }

        // Scale relaxes toward 1 at 2 units per second but jumps straight up to the hover size.
        // The hover size is 1 at 1 unit or more from the cursor and 1.5 within 0.12, for example
        // 1.25 at 0.56.
        transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one, 2f * Time.deltaTime);
        var dist = ((Vector2)GameManager.instance.mainCamera.
            ScreenToWorldPoint(Input.mousePosition) - (Vector2)this.transform.position).magnitude;

        var currentScale = this.transform.localScale.x;
        var biggestScale = Mathf.Lerp(1f, 1.5f, Mathf.InverseLerp(1f, 0.12f, dist));
        if (biggestScale > currentScale)
            transform.localScale = new Vector3(biggestScale, biggestScale, 1);
    }

    public void InitializeInitial()
    {
        spriteRenderer.sprite = input;
        spriteRenderer.transform.localScale = new Vector3(0.17f, 0.2f, 1);
    }

    public void InitializePositive()
    {
        spriteRenderer.sprite = positive;
        spriteRenderer.transform.localScale = new Vector3(0.17f, 0.2f, 1);
    }

    public void InitializeNegative()
    {
        spriteRenderer.sprite = negative;
        spriteRenderer.transform.localScale = new Vector3(0.17f, 0.2f, 1);
    }

    /// <summary>
    /// Null clears the preference and hides the arrow. Otherwise the arrow turns from +X to face
    /// along the connection away from this neuron, becomes fully opaque, and the timer restarts
    /// from directionTime.
    /// </summary>
    public void InitializeDirection(NeuronConnection connection)
    {
        preferredConnection = connection;
        connectionTime = 0;

        if (connection != null)
        {
            arrowTransform.transform.localRotation = Quaternion.FromToRotation(Vector3.right, 
                connection.GetDirection(this));
            connectionTime = GameManager.instance.directionTime;

            var c = arrowRenderer.color;
            c.a = 1;
            arrowRenderer.color = c;
        }

        arrowTransform.gameObject.SetActive(connection != null);
    }
}
