/*
 * Translates the text of every TextMeshPro and TextMeshProUGUI component under a root GameObject
 * in place. The trimmed current text is the lookup key, and the shared font is applied when one is
 * set. Objects tagged "NotLocalized" are skipped, and a missing translation is logged without
 * changing the text.
 */
using TMPro;
using UnityEngine;

namespace Assets.Jalvevan.Util
{
    public static class TranslationUtil
    {
        public static void updateLocalization(GameObject root)
        {
            // Passing true includes inactive children, so pages and prefabs that are hidden still
            // get translated.
            foreach (TextMeshPro text in root.GetComponentsInChildren<TextMeshPro>(true))
            {
                if (!"NotLocalized".Equals(text.gameObject.tag))
                {
                    // Trimming drops the surrounding whitespace from the key, and the text is
                    // replaced without it. Running this again on the same objects uses the already
                    // translated text as the key.
                    string englishText = text.text.Trim();
                    string translated = LocalizationText.GetText(englishText);
                    if (translated != null)
                    {
                        text.text = translated;
                        // The font is swapped only when a translation was found and FontManager
                        // has a font.
                        if (FontManager.Font() != null)
                        {
                            text.font = FontManager.Font();
                        }
                    }
                    else
                    {
                        Debug.Log("Did not find translation for string \"" + englishText + "\"");
                    }
                }
            }


            // Repeats the same steps for UI text, which is a separate component type.
            foreach (TextMeshProUGUI text in root.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                if (!"NotLocalized".Equals(text.gameObject.tag))
                {
                    string englishText = text.text.Trim();
                    string translated = LocalizationText.GetText(englishText);
                    if (translated != null)
                    {
                        text.text = translated;
                        if (FontManager.Font() != null)
                        {
                            text.font = FontManager.Font();
                        }
                    }
                    else
                    {
                        Debug.Log("Did not find translation for string \"" + englishText + "\"");
                    }
                }
            }
        }
    }
}
