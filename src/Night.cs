using System.Collections;
using System.Collections.Generic;
using DALVERO.SharedCore;
using UnityEngine;

/// <summary>
/// One chapter: its texts, voice lines and clocks, the NightActions under it that play as its clock
/// runs, and the capture of a monster that wins it.
/// </summary>
public class Night : MonoBehaviour
{
    public int night;
    public bool startWithoutBook;
    public Room startingRoom;
    public int pagesToWin;

    public ManagedEntryRef chapterTextRef;
    public ManagedEntryRef introTextRef;
    public ManagedEntryRef restartLoc;
    public ManagedEntryRef bookCompleteLoc;
    public ManagedEntryRef victoryTitle;
    public List<ManagedEntryRef> victoryTexts = new List<ManagedEntryRef>();

    public string introVO;
    public string restartVO;
    public string bookCompleteVO;

    /// <summary>
    /// How long the capture of a monster plays before the chapter is won.
    /// </summary>
    public float captureLength = 2f;

    public float timeOfNight;
    public float lightningTimer;

    private float victoryTime;
    private Monster capturedMonster;

    public bool DetermineWin()
    {
        return capturedMonster != null;
    }

    public void Restart()
    {
        timeOfNight = 0;
        lightningTimer = 0;
        victoryTime = 0;
        capturedMonster = null;
        if (startWithoutBook)
        {
            MagicBook.instance.gameObject.SetActive(false);
        }

        foreach (var action in GetComponentsInChildren<NightAction>())
        {
            action.Restart();
        }

        RestartPlayer(startingRoom ? startingRoom.safeNode : null);
    }

    public void RestartPlayer(PlayerNode node)
    {
        if (node != null)
        {
            PlayerNodeController.instance.currentNode = node;
        }
    }

    public void UpdateNightEvents()
    {
        PlayActions(false, timeOfNight);
    }

    public void UpdateVictoryEvents()
    {
        victoryTime += Time.deltaTime;
        PlayActions(true, victoryTime);
    }

    /// <summary>
    /// The actions play in order: each starts once the clock reaches its time and every earlier one
    /// is complete.
    /// </summary>
    private void PlayActions(bool victory, float clock)
    {
        foreach (var action in GetComponentsInChildren<NightAction>())
        {
            if (action.victory != victory || action.complete)
            {
                continue;
            }

            if (!action.started && clock >= action.time)
            {
                action.Play();
            }

            return;
        }
    }

    public void CaptureMonster(Monster m)
    {
        capturedMonster = m;
        StartCoroutine(PlayCapture());
    }

    private IEnumerator PlayCapture()
    {
        yield return new WaitForSeconds(captureLength);
        Progression.instance.victoryAnimationComplete = true;
    }

    public void ExitNight()
    {
        gameObject.SetActive(false);
    }
}
