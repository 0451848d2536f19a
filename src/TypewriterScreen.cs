/*
 * Plays localized lines one after another in stacked typewriter boxes, then runs a continue
 * callback. Show sets the title, hides every box and queues at most one string per box. While no
 * fade is running and the delay has passed, Update takes the first box that is still typing and
 * waits for it, or else takes the first hidden box. It places that box below the ones above it and
 * starts typing the head of the queue. Once the queue is empty, the continue action runs a single
 * time after about five seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DALVERO.SharedCore;
using DALVERO.Core;
using DALVERO.Core.UI;

public class TypewriterScreen : MonoBehaviour
{
    [SerializeField]
    private UIText title;
    [SerializeField]
    private TypewriterShader[] typewriterTexts;

    /// <summary>
    /// Index-aligned with typewriterTexts and filled once, in Init.
    /// </summary>
    private List<UIText> uiTexts = new List<UIText>();
    /// <summary>
    /// A FIFO queue: Update consumes the string at index 0.
    /// </summary>
    private List<string> typewriterStrings = new List<string>();

    [SerializeField]
    private float delayBetweenTyping = 2.0f;

    private Action continueAction;
    Fader fader;
    bool initialized;
    float timer;
    float finishTimer;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Show also calls Init, because Awake only runs once the object is active. The flag stops
    /// uiTexts from being filled twice.
    /// </summary>
    private void Init()
    {
        if (initialized == true)
            return;

        for (int i = 0; i < typewriterTexts.Length; i++)
        {
            uiTexts.Add(typewriterTexts[i].gameObject.GetComponent<UIText>());
            uiTexts[i].text = null;
        }

        fader = GetComponent<Fader>();

        initialized = true;
    }

    private void Update()
    {
        // While the fader is fading, nothing advances and neither timer counts down.
        if (fader != null && fader.Fading == true)
            return;

        // timer is set when a box starts typing. With the default of 2.0, the next box starts no
        // sooner than 2 s later, and only after the running box has finished.
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer > 0)
                return;
        }

        if (typewriterStrings.Count > 0)
        {
            for (int i = 0; i < typewriterTexts.Length; i++)
            {
                // The first active box that is still typing blocks the later boxes; a click in
                // that frame finishes it at once.
                if(typewriterTexts[i].gameObject.activeInHierarchy == true && 
                    typewriterTexts[i].State == TypewriterShader.WriterState.InProgress)
                {
                    if(Input.GetMouseButtonDown(0))
                        typewriterTexts[i].FinishImmediate();
                    break;
                }
                else if (typewriterTexts[i].gameObject.activeInHierarchy == false)
                {
                    float reducedY = 0;
                    // Sums the heights of the boxes above, each counting its lines plus one. For
                    // example, with fontSize 30, lineSpacing 1 and two lines in box 0, box 1 is
                    // placed at y = -90.
                    for (int j = i; j-- > 0;)
                    {
                        float spacingSize = uiTexts[j].fontSize * uiTexts[j].lineSpacing;
                        reducedY -= spacingSize * (uiTexts[j].cachedTextGenerator.lineCount + 1);
                    }

                    RectTransform rectTransform = typewriterTexts[i].transform as RectTransform;
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, reducedY);

                    uiTexts[i].text = System.String.Empty;
                    uiTexts[i].gameObject.SetActive(true);
                    typewriterTexts[i].BeginDisplayMode(typewriterStrings[0]);
                    // Removing the head means the next activation types the following string.
                    typewriterStrings.RemoveAt(0);
                    
                    timer = delayBetweenTyping;
                    break;
                }
            }
        }
        else if(continueAction != null)
        {
            // The check comes before the delta is added, so the action fires on the first frame
            // after more than 5 s has built up.
            if (finishTimer > 5.0f)
            {
                Action action = continueAction;
                // Clearing the field before the call means the action runs only once. If the
                // action calls Show, the new continueAction it sets is kept.
                continueAction = null;
                action();
            }
            finishTimer += Time.deltaTime;
        }
    }

    public void Show(ManagedEntryRef titleEntryRef, List<ManagedEntryRef> localizedTextEntries, Action continueAction)
    {
        Init();

        if (!titleEntryRef.IsValid) {
            title.text = null;
        } else {
            title.SetLocalizedText(titleEntryRef.As<LocalizedStringEntry>());
        }

        typewriterStrings.Clear();
        for (int i = 0; i < typewriterTexts.Length; i++)
        {
            uiTexts[i].text = null;
            typewriterTexts[i].gameObject.SetActive(false);
           
            // Entries beyond the number of boxes are ignored. Invalid or non-string entries are
            // skipped, so the strings that remain move up: with entries A, invalid, B, box 0 types
            // A and box 1 types B.
            if (localizedTextEntries != null && i < localizedTextEntries.Count)
            {
                if (localizedTextEntries[i].IsValid)
                {
                    LocalizedStringEntry localizedTextbox = localizedTextEntries[i].As<LocalizedStringEntry>();
                    if (localizedTextbox != null)
                    {
                        typewriterStrings.Add(localizedTextbox.GetLocalizedString());
                    }
                }
            }
        }

        this.continueAction = continueAction;
        // Both timers reset, so the first line starts on the first frame without a fade.
        timer = 0;
        finishTimer = 0;
        gameObject.SetActive(true);
    }

    public void Hide(float dur = 0)
    {
        // With a fader, hiding is a fade-out over dur; without one, the object deactivates at once
        // and dur is ignored.
        if (fader != null)
        {
            fader.FadeOut(dur);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
