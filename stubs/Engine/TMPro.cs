// Stand-in for the TextMesh Pro package: text components with colour, alpha, font and <link>
// tags, an input field, and link hit-testing on a one-line layout (not the real package; nothing is drawn).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    /// <summary>A font asset; a blank placeholder.</summary>
    public class TMP_FontAsset : Object
    {
    }

    /// <summary>A text component: text, colour (alpha is color.a), font and the text's links.</summary>
    public class TMP_Text : MonoBehaviour
    {
        string value = "";

        /// <summary>The text with its rich-text tags (null is kept as "").</summary>
        public string text
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }

        public Color color { get; set; } = Color.white;

        /// <summary>0..1, the same as color.a.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_FontAsset font { get; set; }

        /// <summary>The links of the current text.</summary>
        public TMP_TextInfo textInfo { get { return TMP_TextInfo.Parse(value); } }
    }

    /// <summary>Text in world space.</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        string value = "";

        public string text
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }
    }

    /// <summary>One &lt;link="id"&gt;…&lt;/link&gt; of a text, by visible character positions.</summary>
    public struct TMP_LinkInfo
    {
        internal string id;
        /// <summary>Index of the first visible character of the link text.</summary>
        internal int linkTextfirstCharacterIndex;
        internal int linkTextLength;

        public string GetLinkID() { return id; }
    }

    /// <summary>What the layout of a text yields: its links.</summary>
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        public int linkCount;

        internal static TMP_TextInfo Parse(string text)
        {
            var links = new List<TMP_LinkInfo>();
            var visible = new StringBuilder();
            TMP_LinkInfo open = default;
            bool inLink = false;
            int i = 0;
            while (i < text.Length)
            {
                int close = text[i] == '<' ? text.IndexOf('>', i + 1) : -1;
                if (close < 0)
                {
                    visible.Append(text[i++]);
                    continue;
                }
                string tag = text.Substring(i + 1, close - i - 1).Trim();
                i = close + 1;
                if (tag.StartsWith("link=") || tag.StartsWith("link ="))
                {
                    string id = tag.Substring(tag.IndexOf('=') + 1).Trim().Trim('"', '\'');
                    open = new TMP_LinkInfo { id = id, linkTextfirstCharacterIndex = visible.Length };
                    inLink = true;
                }
                else if (tag == "/link" && inLink)
                {
                    open.linkTextLength = visible.Length - open.linkTextfirstCharacterIndex;
                    links.Add(open);
                    inLink = false;
                }
            }
            return new TMP_TextInfo { linkInfo = links.ToArray(), linkCount = links.Count };
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The text is laid out as one line, one unit per visible character, x = character index:
        /// the index of the link covering floor(position.x), else -1.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            int x = Mathf.FloorToInt(position.x);
            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (x >= link.linkTextfirstCharacterIndex && x < link.linkTextfirstCharacterIndex + link.linkTextLength)
                    return i;
            }
            return -1;
        }
    }
}
