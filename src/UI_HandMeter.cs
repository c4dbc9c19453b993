/*
 * Each frame shows the hand sprite indexed by current health, clamped so that health above the
 * last index uses the last sprite.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_HandMeter : MonoBehaviour
{
    public Sprite[] handSprites;
    [SerializeField]
    private Image handImage;
    [SerializeField]
    private float initialRotation, finalRotation;

    private float rotationToBeApplied;

    private void Update()
    {
        handImage.sprite = handSprites[Mathf.Clamp(GameManager.instance.Health, 0, handSprites.Length-1)];
    }
}
