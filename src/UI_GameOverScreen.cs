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
        // Time.time stops while timeScale is 0 but unscaledTime runs, so this gap is not a plain
        // one second.
        minClickTime = Time.time + 1;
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
