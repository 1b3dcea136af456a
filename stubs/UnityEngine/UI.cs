/*
 * Engine stand-in (UnityEngine.UI and TMPro): a UI image and a text label, each only the value
 * that the game and the plug-in set on it.
 */
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; }
    }
}
