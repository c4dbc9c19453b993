/*
 * Drifts an object around its starting point. It moves at speed to a random point within distance,
 * rests for restDuration, and repeats; a distance near zero disables it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Wobble : MonoBehaviour
{
    public float distance = 1f;
    public float speed = 1f;
    public float restDuration = 0.5f;
    Vector2 initialPosition;

    void Start()
    {
        if(distance > 0.0001f)
        {
            StartCoroutine(WobbleCoroutine());
        }
        initialPosition = transform.position;
    }

    IEnumerator WobbleCoroutine()
    {
        // Waits one frame so that Start has stored initialPosition, which happens only after this
        // coroutine is started.
        yield return null;

        var currentPos = Vector2.zero;

        while(true)
        {
            Vector2 targetPos = Random.insideUnitCircle * distance;
           
            // The squared distance is compared with 0.0001, which means the object stops within
            // 0.01 units of the target.
            while((targetPos - currentPos).sqrMagnitude > 0.0001f)
            {
                currentPos = Vector2.MoveTowards(currentPos, targetPos, speed * Time.deltaTime);
                transform.position = initialPosition + currentPos;
                yield return null;
            }

            yield return new WaitForSeconds(restDuration);
        }
    }
}
