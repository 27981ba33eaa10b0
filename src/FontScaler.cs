/*
 * Rounds a float size to the nearest int and sets it as the attached GUIText's font size.
 */
using UnityEngine;

public class FontScaler : MonoBehaviour
{
    public void onFontSizeChanged(float newSize)
    {
        guiText.fontSize = Mathf.RoundToInt(newSize);
    }
}
