// Stand-in for TextMeshPro (TMPro): text components that hold their text; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text;
    }

    public class TextMeshProUGUI : Component
    {
        public string text;
    }
}
