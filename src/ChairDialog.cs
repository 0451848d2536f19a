using DALVERO.Core;
using DALVERO.Core.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A dialog of the HUD: a title, a body, buttons with labels, and a marker on the map for each
/// chapter.
/// </summary>
public class ChairDialog : MonoBehaviour
{
    public UIText title;
    public UIText body;
    public Button[] buttons = new Button[0];
    public UIText[] buttonLabels = new UIText[0];
    public GameObject[] mapMarkers = new GameObject[0];

    public void Clear()
    {
        SetTitle(null);
        SetBody(null);
        foreach (var button in buttons)
        {
            button.onClick.RemoveAllListeners();
        }
    }

    public void SetTitle(LocalizedStringEntry entry)
    {
        title.SetLocalizedText(entry);
    }

    public void SetBody(LocalizedStringEntry entry)
    {
        body.SetLocalizedText(entry);
    }

    public void SetButtonAction(UnityAction action, int i)
    {
        buttons[i].onClick.RemoveAllListeners();
        buttons[i].onClick.AddListener(action);
    }

    /// <summary>
    /// A null label keeps the button's own label.
    /// </summary>
    public void SetButtonLabel(LocalizedStringEntry label, int i)
    {
        if (label != null)
        {
            buttonLabels[i].SetLocalizedText(label);
        }
    }

    /// <summary>
    /// Only the current chapter's marker shows.
    /// </summary>
    public void UpdateMapMarkers()
    {
        var current = Progression.instance ? Progression.instance.GetNightIndex() : -1;
        for (var i = 0; i < mapMarkers.Length; i++)
        {
            mapMarkers[i].SetActive(i == current);
        }
    }
}
