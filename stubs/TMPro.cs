// Stand-in for TextMeshPro: text labels, font assets and the input field.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Midline, MidlineLeft }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
    }

    public class TMP_InputField : MonoBehaviour
    {
        string _text = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        // A new text fires onValueChanged, as typing does.
        public string text
        {
            get { return _text; }
            set
            {
                if (value == _text) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
