// Stand-in for TextMeshPro, not served here: a UI text component that keeps its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }
}
