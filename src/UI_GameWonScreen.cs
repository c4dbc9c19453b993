/*
 * Shows the victory panel when the round timer runs out, with a quote chosen by remaining health.
 * A click reloads the scene, but only after one second of unscaled time has passed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_GameWonScreen : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private GameObject screen;
    float minClickTime;
    public TextMeshProUGUI label;
    private string[] victoryText = new string[]
    {
        "\"I was so close to a proper dictators Heil.\"",
        "\"Really?! No Heil today?\"",
        "\"Finally. My hand got numb.\"",
        "\"You're breathtaking.\"",
        "\"Halfway there and the sun is shining.\"",
        "\"Aren't dogs the greatest animals. They make me so happy.\"",
        "\"I am going to be an artist.\"",
        "\"I love every race.\"",
        "\"What a wonderful day!\"",
    };

    private void Awake()
    {
        GameManager.OnGameWon += ShowScreen;
    }

    void ShowScreen()
    {
        // The index is health·2 minus 1 or 2, because Random.Range's integer upper bound is
        // exclusive, then clamped to the array. Full health of 4 gives 6 or 7; health 1 gives 0 or
        // 1.
        label.text = victoryText[Mathf.Clamp(GameManager.instance.Health * 2 - Random.Range(1, 3), 0, victoryText.Length-1)];
        minClickTime = Time.unscaledTime + 1;
        screen.SetActive(true);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(Time.unscaledTime > minClickTime)
        {
            GameManager.instance.ReloadScene();
        }
    }

    private void Update()
    {
        // Pressing 1 opens the panel directly.
        if(Input.GetKeyDown("1"))
        {
            ShowScreen();
        }
    }

    private void OnDestroy()
    {
        GameManager.OnGameWon -= ShowScreen;
    }
}
