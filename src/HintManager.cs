using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hints shown to the player in this chapter, and the time since the last one.
/// </summary>
public class HintManager : MonoBehaviour
{
    public static HintManager instance;

    public readonly List<string> shownHints = new List<string>();
    public float timeSinceHint;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        timeSinceHint += Time.deltaTime;
    }

    public void ResetChapter()
    {
        shownHints.Clear();
        timeSinceHint = 0;
    }

    /// <summary>
    /// After a death that keeps the progress, the hints already shown stay shown.
    /// </summary>
    public void ResetChapterSaveProgress()
    {
        timeSinceHint = 0;
    }
}
