/*
 * Draws a link between two neurons as a four-point line and carries the travel speed that signals
 * on it use and raise. Its points are refreshed every frame so the line follows neurons as they
 * move.
 */
using UnityEngine;

public class NeuronConnection : MonoBehaviour
{
    public Neuron from;
    public Neuron to;
    public LineRenderer lineRenderer;

    public float speed;
    private Vector3[] positions = new Vector3[4];

    public void Initialize(Neuron from, Neuron to)
    {
        this.from = from;
        this.to = to;
        lineRenderer.positionCount = 4;

        var gradient = new Gradient();
        // Color keys at 0.2 and 0.8 match the inner points, so each end segment keeps its neuron's
        // color and only the middle segment blends.
        gradient.colorKeys = new GradientColorKey[]
        {
            new GradientColorKey(from.connectionColor, 0.2f),
            new GradientColorKey(to.connectionColor, 0.8f)
        };
       
        lineRenderer.colorGradient = gradient;
        UpdatePositions();

        // Every connection starts at 0.5 units per second; Signal adds 0.05 on each arrival.
        speed = 0.5f;
    }

    private void Update()
    {
        UpdatePositions();
    }

    private void UpdatePositions()
    {
        positions[0] = from.transform.position;
        positions[1] = Vector3.Lerp(from.transform.position, to.transform.position, 0.2f);
        positions[2] = Vector3.Lerp(from.transform.position, to.transform.position, 0.8f);
        positions[3] = to.transform.position;
        lineRenderer.SetPositions(positions);
    }

    /// <summary>
    /// Returns the vector pointing away from the given neuron; any neuron that is not 'from' is
    /// treated as 'to'.
    /// </summary>
    public Vector3 GetDirection(Neuron neuron)
    {
        if(from == neuron)
        {
            return to.transform.position - from.transform.position;
        }

        return from.transform.position - to.transform.position;
    }
}
