// Stand-in for the engine's components, which can't be had here: they hold what the game sets,
// and nothing is drawn or heard.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public static Camera main => Engine.Live().Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        // Orthographic, size 5, around the camera's position, over a 1920x1080 screen.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var origin = transform.position;
            return new Vector3(origin.x + (position.x - 960) / 108, origin.y + (position.y - 540) / 108, origin.z + position.z);
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class LineRenderer : Component
    {
        public int positionCount;
        public Gradient colorGradient;
        public Vector3[] positions;

        public void SetPositions(Vector3[] positions)
        {
            this.positions = (Vector3[])positions.Clone();
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public class Canvas : Component
    {
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    // A circle, as the signals' collider is.
    public class Collider2D : Component
    {
        public float radius;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // Loads at the end of the frame: every object goes, and the scene's builder runs again.
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.pendingScene = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.activeScene };
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
