/*
 * Shakes the object it sits on whenever health is lost. Each shake jitters the local position
 * within minStrength of its start until a budget of 2 is used up at dampingSpeed per second, then
 * snaps back.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    private Transform trans;
    private Vector3 originalPos;

    [SerializeField]
    private float minStrength, maxStrength, dampingSpeed, shakeDuration;

    void Awake()
    {
        trans = GetComponent<Transform>();
        originalPos = transform.localPosition;
        GameManager.OnHealthLoss += TriggerShake;
    }

    void Update()
    {
        // For example, a dampingSpeed of 4 gives a half-second shake; a new loss during a shake
        // restarts the budget.
        if (shakeDuration > 0)
        {
            transform.localPosition = originalPos + Random.insideUnitSphere * minStrength;
            shakeDuration -= Time.deltaTime * dampingSpeed;
        }

        else
        {
            shakeDuration = 0f;
            transform.localPosition = originalPos;
        }
    }

    public void TriggerShake()
    {
        shakeDuration = 2f;
    }

    private void OnDestroy()
    {
        GameManager.OnHealthLoss -= TriggerShake;
    }
}
