/*
 * Shows the game-over panel when health runs out and reloads the scene on a click. Clicks count
 * only after one second of unscaled time, since the game is paused when the panel appears.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class UI_GameOverScreen : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private GameObject screen;
    float minClickTime;
    private void Awake()
    {
        GameManager.OnHealthEmpty += ShowScreen;
    }

    void ShowScreen()
    {
        screen.SetActive(true);
        minClickTime = Time.unscaledTime + 1;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Time.unscaledTime > minClickTime)
        {
            GameManager.instance.ReloadScene();
        }
    }

    private void Update()
    {
        // The backquote key opens the panel directly.
        if (Input.GetKeyDown("`"))
        {
            ShowScreen();
        }
    }

    private void OnDestroy()
    {
        GameManager.OnHealthEmpty -= ShowScreen;
    }
}
