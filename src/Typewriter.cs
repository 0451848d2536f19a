using DALVERO.Core;
using DALVERO.SharedCore;
using UnityEngine;

/// <summary>
/// The tutorial's typewriter. After a jump scare in the tutorial, it types its recovery text.
/// </summary>
public class Typewriter : MonoBehaviour
{
    public static Typewriter instance;

    public ManagedEntryRef title;
    public ManagedEntryRef recoverText;
    public ManagedEntryRef buttonLabel;

    /// <summary>
    /// Set for one recovery; the next Update shows it.
    /// </summary>
    public bool iJumpScareRecover;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (iJumpScareRecover)
        {
            iJumpScareRecover = false;
            UIChair.DoDialogTypewriter(title.As<LocalizedStringEntry>(), recoverText.As<LocalizedStringEntry>(), Close,
                buttonLabel.As<LocalizedStringEntry>());
        }
    }

    private void Close()
    {
        UIChair.HideDialogTypewriter();
    }

    public void Restart()
    {
        iJumpScareRecover = false;
        if (UIChair.instance != null)
        {
            Close();
        }
    }
}
