using DALVERO.Core;
using DALVERO.SharedCore;
using UnityEngine;

/// <summary>
/// A timed action of a Night: it shows its text as a subtitle for duration seconds, or as victory
/// text for a victory action, and is complete once the text is done.
/// </summary>
public class NightAction : MonoBehaviour
{
    public float time;
    public float duration = 3f;
    public bool victory;
    public ManagedEntryRef text;
    public bool complete;

    public bool started { get; private set; }

    public void Play()
    {
        started = true;
        if (victory)
        {
            Progression.instance.VictoryText(text.As<LocalizedStringEntry>(), duration, this);
        }
        else
        {
            Progression.instance.SubtitleText(text.As<LocalizedStringEntry>(), duration, this);
        }
    }

    public void Restart()
    {
        started = false;
        complete = false;
    }
}
