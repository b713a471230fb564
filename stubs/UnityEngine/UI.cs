// Stand-in for the Unity engine: canvas, UI graphic and TextMeshPro types; they hold values only,
// but a Button raises onClick and a Scrollbar onValueChanged when its value changes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Scrollbar : Behaviour
    {
        float current;

        /// <summary>
        /// Takes no argument here, unlike Unity's Scrollbar, whose event passes the new value as a
        /// float.
        /// </summary>
        public UnityEvent onValueChanged { get; set; } = new UnityEvent();

        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke();
            }
        }
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }

    public enum FontStyles { Normal, Bold }

    public class TMP_FontAsset : Object { }

    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        readonly TMP_TextInfo info = new TMP_TextInfo();
        string parsedText;

        public string text { get; set; } = string.Empty;
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (parsedText != text) ForceMeshUpdate();
                return info;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            parsedText = text;
            string source = text ?? string.Empty;
            var visible = new List<TMP_CharacterInfo>();
            for (int i = 0; i < source.Length; i++)
            {
                // Any span from '<' to the next '>' is dropped as a tag, unlike TextMeshPro, which
                // shows unrecognised tags as plain text; a '<' with no later '>' is kept as a
                // visible character.
                int tagEnd = source[i] == '<' ? source.IndexOf('>', i + 1) : -1;
                if (tagEnd >= 0) i = tagEnd;
                else visible.Add(new TMP_CharacterInfo { character = source[i] });
            }
            info.characterCount = visible.Count;
            info.characterInfo = visible.ToArray();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
