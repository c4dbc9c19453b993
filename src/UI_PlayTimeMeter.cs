/*
 * Fills the timer image with the remaining fraction of the round, from 1 at the start to 0 at the
 * win.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PlayTimeMeter : MonoBehaviour
{
    [SerializeField]
    private Image timer;

    private void Update()
    {
        timer.fillAmount = GameManager.instance.TimeLeft / GameManager.instance.RoundDuration;
    }
}
