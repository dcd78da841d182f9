/*
 * Represents one selectable language entry. Selecting it raises clickListeners with this item, and
 * the listener reads the language string to handle the choice.
 */
using Jallatro.Helpers;
using UnityEngine;

public class LanguageGridItem : MonoBehaviour
{
    public UnityEngine.UI.Image defaultBackground;
    public UnityEngine.UI.Text nameText;
    public string language;
    public UnityEngine.UI.Image selected;

    public delegate void ButtonClickDelegate(LanguageGridItem gridItem);
    public event ButtonClickDelegate clickListeners;

    public void OnLanguageSelect()
    {
        if (clickListeners != null)
            clickListeners(this);
    }
}
