/*
 * Applies the current language's text, font, font size and line spacing to the Text on the same
 * object when it starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;
    private bool isDefinedSize = false;
    int fontSize = 10;

    // Use this for initialization
    void Start()
    {
        var text = GetComponent<Text>();
        // The Text's own inspector size is recorded once and used as the base that
        // LocalizationManager scales.
        if(!isDefinedSize){
            fontSize = text.fontSize;
        }
        isDefinedSize = true;
        // The existing text is kept when the key is null or has no localized value.
        if (key != null){
            var value = LocalizationManager.instance.GetLocalizedValue(key);
            if (value != null)
            {
                text.text = value;
            }
        }
        text.font = LocalizationManager.instance.GetFont();
        text.fontSize = LocalizationManager.instance.GetFontSize(fontSize);
        text.lineSpacing = LocalizationManager.instance.GetLineSpacing();
    }
}
