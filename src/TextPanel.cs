/*
 * Shows a localized string on this panel through a child TypewriterShader. The panel is activated
 * first, and Deactivate hides it again.
 */
using UnityEngine;
using DALVERO.Core;
using DALVERO.Core.UI;

public class TextPanel : MonoBehaviour
{
    private string idealText;

    public float timeBetweenCharacters = 0.15f;
    private int currentCharacter;
    private UIText uiText;
    private TypewriterShader typing;
    private float timer;

    void Awake()
    {
        uiText = GetComponentInChildren<UIText>();
        typing = GetComponentInChildren<TypewriterShader>();
    }

    public void MakeActive(LocalizedStringEntry text, float timeBetween = 0.15f)
    {
        // A null entry returns before anything changes, so the panel keeps both its visibility and
        // its timing.
        if (text == null)
        {
            return;
        }
        timeBetweenCharacters = timeBetween;

        gameObject.SetActive(true);
        // The string is built with an empty parameter array.
        typing.BeginDisplayMode(text.GetLocalizedParamString(new string[0]));
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
