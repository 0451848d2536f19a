/*
 * Runs a level as a frame-driven state machine that moves the player through each night: start,
 * introduction, first room, play, pause, monster pounce and jump scare, an optional rewarded-ad
 * continue, capture and victory. Each Update first lets UpdateRules pick the next state from the
 * current one plus one-frame request flags set by buttons, monsters and ad callbacks. It then runs
 * the exit handler of the old state and the enter handler of the new one, or the per-frame handler
 * when nothing changed. StartOver rebuilds the whole night, while the saved-progress restart keeps
 * collected pages and only moves the player to a safe node. AdvanceNight stores progress in
 * PlayerPrefs and returns to the menu scene after the last night.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DALVERO.Core;
using DALVERO.SharedCore;
using DALVERO.SharedCore.Attributes;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class Progression : MonoBehaviour
{
    public enum State
    {
        NONE,
        INTRODUCTION,
        FIRST_ROOM,
        PLAY,
        PAUSE,
        MONSTER_POUNCE,
        JUMP_SCARE,
        SHARE_SCARE,
        RESTART,
        /// <summary>
        /// Set only by the ad callbacks outside Update. The next UpdateRules turns it into RESTART,
        /// so RESTART is entered for one frame and StartOver runs. Setting RESTART directly would
        /// be turned into PLAY by that same pass, and StartOver would be skipped.
        /// </summary>
        CUE_RESTART,
        WAIT_FOR_AD_OFFER,
        CUE_RESTART_WITH_SAVED_PROGRESS,
        RESTART_WITH_SAVED_PROGRESS,
        START,
        CAPTURING,
        VICTORY
    }

    /// <summary>
    /// Cached by the instance getter and filled by a scene search on first access.
    /// </summary>
    private static Progression _instance;
    public int totalNights = 5;
    public bool verbose;

    /// <summary>
    /// Index of the current night. Awake overwrites it from the CurrentLevel preference when a
    /// LevelLogic instance exists, and AdvanceNight increments it. StartOver matches it against
    /// Night.night to pick the active night.
    /// </summary>
    public int night;

    public float maxRecordingTime = 10f;

    public AssetManagerRef shareScreenPrefab;
    public AssetManagerRef staticPrefab;
    public AssetManagerRef watchScreenPrefab;

    /// <summary>
    /// Collectibles added at runtime through AddLooseCollectible. StartOver despawns or hides each
    /// one and then empties the list.
    /// </summary>
    private readonly List<Collectible> looseCollectibles = new List<Collectible>();
    private PoolRef optionsScreenRef;

    internal PoolRef shareScreenRef;

    private PoolRef staticScreenRef;

    private PoolRef dailogScreenRef;
    private bool shouldRecordAudio = true;

    public AssetManagerRef uiPrefab;

    internal PoolRef uiRef;

    [RequireType(typeof(LocalizedStringEntry))]
    public ManagedEntryRef dialogButtonLabelRef;
    private LookyLoo[] buttonLoos;

    /// <summary>
    /// Current chapter
    /// </summary>
    private Night activeNight;

    private Night[] nights;

    private MagicBook book;

    private Typewriter typewriter;

    private bool wasSubTitleActive;

    private bool danger;
    private RawImage videoImage;

    /// <summary>
    /// Set from outside to end CAPTURING. It is cleared with the one-frame flags, so it is seen
    /// only if set after the previous UpdateRules pass.
    /// </summary>
    internal bool victoryAnimationComplete;

    private bool lastFrameDanger;
    private float timeAlive;
    private int nightDeaths;

    /// <summary>
    /// state is the target written by UpdateRules and the callbacks, and lastFrameState is the
    /// state the enter and exit handlers last ran for. lastState is the state before the most
    /// recent change, and PAUSE returns to it.
    /// </summary>
    private State state;
    private State lastFrameState;
    private State lastState;
    /// <summary>
    /// Seconds since the current state was entered. The VICTORY rule compares it with 100, so
    /// writing 97 or 98 shortens that wait to about 3 or 2 seconds.
    /// </summary>
    internal float stateTimer;
    private bool stateBool;

    /// <summary>
    /// The flags cleared in ClearFramewiseInputs are one-frame requests. Public methods set them at
    /// any time, and the next UpdateRules reads them and then drops them. A request that the
    /// current state's rules ignore is lost rather than queued.
    /// </summary>
    private bool iReset;
    private bool iRestart;
    private bool iPause;
    private bool iUnPause;
    private bool iVictory;
    private bool iJumpScare;
    private bool iSoundDone;
    private bool iUploadDone;
    private bool iWinScreenComplete;

    /// <summary>
    /// Guards the book-complete voice line and subtitle so they fire once per StartOver, which
    /// resets it.
    /// </summary>
    internal bool bookComplete;
    /// <summary>
    /// PlayStateUpdate sets this and activates the book object once a book item has been collected.
    /// </summary>
    private bool hasBook;
    /// <summary>
    /// Set by JumpScare. MONSTER_POUNCE waits for it to become non-null, and JUMP_SCARE uses its
    /// length as the scare's duration. Both restart paths clear it.
    /// </summary>
    private JumpScareCam scareCam;
    /// <summary>
    /// Seconds left for the subtitle shown by SubtitleText, where zero means no timed subtitle.
    /// subtitleAction is marked complete when that time runs out or when a new subtitle replaces
    /// it.
    /// </summary>
    private float subtitleTime;
    private NightAction subtitleAction;

    private float recordingTime;

    private Texture2D videoThumbnailTexture;

    private Button optionButton;
    private bool freeing;
    private bool testStatic;
    public bool showPicInPic;

    public bool recordDanger;
    public bool isRecordDangerWithPhoto;
    private Monster.Type killedByMonsterType;

    public static Progression instance
    {
        get
        {
            // Searches the scene on first use and again after the cached object is destroyed,
            // because Unity's == null is true for destroyed objects.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<Progression>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        // Without a LevelLogic instance, the inspector value of night is kept.
        if (LevelLogic.instance)
        {
            night = PlayerPrefs.GetInt("CurrentLevel");
        }

        book = MagicBook.instance;
        typewriter = Typewriter.instance;

        // The UI is spawned here so the options button can be hooked up before Start. PauseToggle
        // acts as pause or resume depending on the state.
        uiRef = PoolObject.Spawn(uiPrefab);
        videoImage = uiRef.transform.GetComponentInChildren<RawImage>();
        videoImage.gameObject.SetActive(false);

        optionButton = uiRef.transform.Find("Canvas/Options Button").GetComponent<Button>();
        optionButton.onClick.AddListener(PauseToggle);
    }

    private void Start()
    {
        // Collected while the nights are still active, because GetComponentsInChildren skips
        // inactive objects by default. The array keeps them after they are hidden below, and
        // StartOver re-activates the matching one.
        nights = GetComponentsInChildren<Night>();

        // for inspector, hide all nights
        for (var i = 0; i < nights.Length; i++)
        {
            nights[i].gameObject.SetActive(false);
        }

        // NONE makes the first UpdateRules choose START, whose enter handler builds the night.
        lastState = lastFrameState = state = State.NONE;
        recordDanger = PlayerPrefs.GetInt("RecordScare", 0) == 1;
        recordDanger = false;
        isRecordDangerWithPhoto = recordDanger;

        showPicInPic = false;

        if (Application.platform == RuntimePlatform.Android)
        {
            // Earlier subscribers are cleared so only this object's handler reacts to the back
            // button.
            AndroidBackButton.instance.ClearAll();
            AndroidBackButton.instance.OnButtonDown += DoBackButtonLogic;
        }

        // Both ad events act only while the state is WAIT_FOR_AD_OFFER.
        GoogleMobileAdsManager.AdFailedToDisplay += AdFailedToDisplay;
        GoogleMobileAdsManager.RewardedAdCompletedWithObject += RewardedAdCompletedWithObject;
    }

    private void Update()
    {
        // While a level is loading, no time passes and no state logic runs.
        if (LevelLogic.instance && LevelLogic.instance.loading)
        {
            return;
        }

        // GetDeltaTime returns zero in the paused states, so timeAlive counts only active time.
        timeAlive += GetDeltaTime();
        UpdateRules();

        // A change made by UpdateRules, or by a callback since the last frame, is handled in this
        // same frame. The old state's exit handler runs before the new state's enter handler, and
        // the per-frame handler is skipped for that frame.
        if (state != lastFrameState)
        {
            lastState = lastFrameState;
            StateExit();
            StateEnter();
        }
        else
        {
            StateUpdate();
        }

        // This must come last: StateExit reads lastFrameState as the state being left, and the
        // next frame compares against it.
        lastFrameState = state;
    }

    /// <summary>
    /// Takes at most one transition per call, and the first matching branch wins, so the branch
    /// order is a priority list. In PLAY, for example, a pause request is checked before Win, Win
    /// before DetermineWin, and all of them before a pounce requested in the same frame.
    /// </summary>
    private void UpdateRules()
    {
        // iReset, from RetryButton or AdvanceNight, forces START from any state. If the state is
        // already START, no change is seen and StartOver does not run again.
        if (state == State.NONE || iReset)
        {
            nightDeaths = 0;
            state = State.START;
        }
        else if (state == State.CUE_RESTART)
        {
            state = State.RESTART;
        }
        else if (state == State.CUE_RESTART_WITH_SAVED_PROGRESS)
        {
            state = State.RESTART_WITH_SAVED_PROGRESS;
        }
        else if (state == State.START && (night > 0) && activeNight.introTextRef.IsValid)
        {
            var analyticsKey = "Night_" + night + "_StartedCount";
            var nightStartedCount = PlayerPrefs.GetInt(analyticsKey, 1);
            Analytics.CustomEvent("NightsStarted", new Dictionary<string, object>
            {
                {analyticsKey, nightStartedCount}
            });
            PlayerPrefs.SetInt(analyticsKey, nightStartedCount + 1);

            state = State.INTRODUCTION;
        }
        else if (state == State.START && (night > 0) && !activeNight.introTextRef.IsValid)
        {
            // Nights after 0 that have no intro text go straight to PLAY.
            state = State.PLAY;
        }
        else if (state == State.RESTART || state == State.RESTART_WITH_SAVED_PROGRESS)
        {
            state = State.PLAY;
        }
        else if ((state == State.START || state == State.RESTART) && night == 0)
        {
            state = State.PLAY;
        }
        else if (state == State.INTRODUCTION && Input.GetMouseButtonUp(0) && !freeing)
        {
            state = State.FIRST_ROOM;
        }
        else if (state == State.INTRODUCTION && iUnPause)
        {
            state = State.FIRST_ROOM;
        }
        else if (state == State.FIRST_ROOM && PlayerNodeController.instance.currentNode.room != activeNight.startingRoom)
        {
            state = State.PLAY;
        }
        else if (state == State.FIRST_ROOM && iPause && night != 5)
        {
            state = State.PAUSE;
        }
        else if (state == State.PLAY && iPause && night != 5)
        {
            state = State.PAUSE;
        }
        else if (state == State.PAUSE && iUnPause)
        {
            // lastState holds the state that was left when PAUSE was entered, so play resumes in
            // PLAY or FIRST_ROOM. Returning to PLAY runs PlayStateEnter again.
            state = lastState;
        }
        else if ((state == State.PLAY || state == State.FIRST_ROOM) &&
                 iVictory)
        {
            state = State.VICTORY;
        }
        else if ((state == State.PLAY || state == State.FIRST_ROOM) &&
                 activeNight.DetermineWin())
        {
            state = State.CAPTURING;
        }
        else if ((state == State.CAPTURING) &&
                 (victoryAnimationComplete))
        {
            state = State.VICTORY;
        }
        else if (state == State.VICTORY && (iWinScreenComplete || stateTimer > 100) && night == totalNights)
        {
            state = State.NONE;
        }
        else if (state == State.VICTORY && (iWinScreenComplete || stateTimer > 100))
        {
            // The exit handler runs after this assignment and advances night, so the START enter
            // handler's StartOver loads the next night.
            state = State.START;
        }
        else if (state == State.PLAY && iJumpScare)
        {
            state = State.MONSTER_POUNCE;
        }
        else if (state == State.FIRST_ROOM && iJumpScare)
        {
            state = State.MONSTER_POUNCE;
        }
        else if (state == State.MONSTER_POUNCE && scareCam != null)
        {
            state = State.JUMP_SCARE;
        }
        else if (state == State.JUMP_SCARE && night == 0)
        {
            if (stateTimer > scareCam.length)
            {
                state = State.PLAY;
                Typewriter.instance.iJumpScareRecover = true;
            }
        }
        else if (state == State.JUMP_SCARE && stateTimer > scareCam.length && CameraController.instance.mode == CameraController.Mode.VR)
        {
            // don't bother with Ad logic for headset
            state = State.RESTART;
        }
        else if (state == State.JUMP_SCARE && stateTimer > scareCam.length && !recordDanger)
        {
            // The continue offer needs ads to be available and at least one page collected. The
            // player then sees the continue screen, and the state waits for AdFailedToDisplay or
            // RewardedAdCompletedWithObject. Every other case restarts the night from scratch.
            if (GoogleMobileAdsManager.CanPlayAds && CollectionManager.instance.GetNumCollected("page") > 0)
            {
                state = State.WAIT_FOR_AD_OFFER;
                UIChair.DoContinueScreen();
                UIChair.SetRotation();

                // NOTE: we wait for ad event to fire
            }
            else
            {
                state = State.RESTART; // fall back to before
            }
        }
        else if (state == State.JUMP_SCARE && stateTimer > scareCam.length)
        {
            state = State.RESTART;
        }
        else if (state == State.SHARE_SCARE && iRestart)
        {
            // The same offer check as after a jump scare, reached from SHARE_SCARE once
            // RestartButton has been pressed.
            if (GoogleMobileAdsManager.CanPlayAds && CollectionManager.instance.GetNumCollected("page") > 0)
            {
                state = State.WAIT_FOR_AD_OFFER;
                UIChair.DoContinueScreen();
                UIChair.SetRotation();

                // NOTE: we wait for ad event to fire
            }
            else
            {
                state = State.RESTART; // fall back to before
            }
        }

        // Runs after every pass, so a flag set between frames is seen by exactly one UpdateRules
        // call.
        ClearFramewiseInputs();
    }

    private void AdFailedToDisplay()
    {
        // A failed ad falls back to a full restart through CUE_RESTART.
        if (state == State.WAIT_FOR_AD_OFFER)
        {
            state = State.CUE_RESTART;
        }
    }

    private void RewardedAdCompletedWithObject(Reward reward)
    {
        if (state == State.WAIT_FOR_AD_OFFER)
        {
            // A non-null reward continues with saved progress, and a null reward is treated like a
            // failed ad.
            if (reward != null)
            {
                state = State.CUE_RESTART_WITH_SAVED_PROGRESS;
            }
            else
            {
                state = State.CUE_RESTART;
            }
        }
    }

    private void StateEnter()
    {
        // stateTimer and stateBool are reset before the state's handler runs, so a handler may
        // overwrite them, as VictoryStateEnter does with stateTimer.
        stateTimer = 0;
        stateBool = false;

        switch (state)
        {
            case State.START:
                StartOver();
                break;
            case State.RESTART:
                StartOver();
                break;
            case State.RESTART_WITH_SAVED_PROGRESS:
                RestartAfterJumpScareWithPagesAndWhatNot();
                break;
            case State.INTRODUCTION:

                IntroductionStateEnter();
                break;
            case State.PLAY:
                PlayStateEnter();
                break;
            case State.PAUSE:
                PauseStateEnter();
                break;
            case State.VICTORY:
                VictoryStateEnter();
                break;
            case State.JUMP_SCARE:
                JumpScareStateEnter();
                break;
            case State.MONSTER_POUNCE:
                PounceStateEnter();
                break;
            case State.CAPTURING:
                CapturingEnter();
                break;
        }
    }

    private void StateUpdate()
    {
        // Uses Time.deltaTime rather than GetDeltaTime, so the timer also counts in paused states
        // such as RESTART or WAIT_FOR_AD_OFFER.
        stateTimer += Time.deltaTime;

        switch (state)
        {
            case State.PLAY:
                PlayStateUpdate();
                break;
            case State.FIRST_ROOM:
                FirstRoomStateUpdate();
                break;
            case State.VICTORY:
                VictoryStateUpdate();
                break;
        }
    }

    private void StateExit()
    {
        // Switches on lastFrameState, so it must run before Update copies state into it.
        // LeaveLevel calls it between frames, when lastFrameState equals the current state.
        switch (lastFrameState)
        {
            case State.INTRODUCTION:
                IntroductionStateExit();
                break;
            case State.PLAY:
                PlayStateExit();
                break;
            case State.PAUSE:
                PauseStateExit();
                break;
            case State.JUMP_SCARE:
                JumpScareStateExit();
                break;
            case State.RESTART:
                RestartExit();
                break;
            case State.VICTORY:
                VictoryStateExit();
                break;
            case State.RESTART_WITH_SAVED_PROGRESS:
                SpecialRestartExit();
                break;
        }
    }

    private void ClearFramewiseInputs()
    {
        iReset = false;
        iPause = false;
        iUnPause = false;
        iVictory = false;
        iJumpScare = false;
        iReset = false;
        iWinScreenComplete = false;

        victoryAnimationComplete = false;
    }

    //MAIN STATE UPDATE FUNCTIONS
    public void StartOver()
    {
        // Serves as the enter handler for both START and RESTART and tells them apart by the
        // already-updated state. It resets hints, player nodes, book, monsters, collections, house
        // and typewriter before play resumes.
        HintManager.instance.ResetChapter();
        PlayerNodeController.instance.Restart();

        book.gameObject.SetActive(true);
        book.StartOver();
        bookComplete = false;

        scareCam = null;

        UIChair.HideSubtitle();

        // The options button is hidden on night 5, which matches the rule that blocks pausing
        // there.
        optionButton.gameObject.SetActive(night != 5);

        var nightLoaded = false;
        // Every Night whose night value matches is activated and restarted, and the last one found
        // becomes activeNight. If none matches, only an error is logged and activeNight keeps its
        // previous value.
        for (var i = 0; i < nights.Length; i++)
        {
            if (nights[i].night == night)
            {
                nights[i].gameObject.SetActive(true);
                activeNight = nights[i];
                nights[i].Restart();
                nightLoaded = true;
            }
            else
            {
                nights[i].gameObject.SetActive(false);
            }
        }

        if (!nightLoaded)
        {
            Debug.LogError("no night for " + night);
        }

        // PlayStateUpdate turns hasBook on, and shows the book, when a book item is picked up.
        hasBook = !activeNight.startWithoutBook;

        ActionNodeController.instance.Restart();
        ResetAllMonsters();

        timeAlive = 0;
        killedByMonsterType = Monster.Type.None;
        Monster.someMonsterPouncing = false;

        FindObjectOfType<Player>().Release();

        // Clearing the collection here is why the night 1 page check below, and the one in
        // IntroductionStateEnter, see zero pages after every restart.
        CollectionManager.instance.Reset();
        FindObjectOfType<House>().StartOver();
        typewriter.Restart();

        // Pooled collectibles go back to their pool, and the others are reset and hidden.
        // Destroyed entries fail Unity's bool conversion and are skipped.
        for (var i = 0; i < looseCollectibles.Count; i++)
        {
            if (looseCollectibles[i])
            {
                var pObject = looseCollectibles[i].GetComponent<PoolObject>();
                if (pObject != null)
                {
                    pObject.Despawn();
                }
                else
                {
                    looseCollectibles[i].Reset(false);
                    looseCollectibles[i].gameObject.SetActive(false);
                }
            }
        }

        looseCollectibles.Clear();

        // state already holds the new state here, so this branch runs only on RESTART, not on
        // START. iSoundDone is false while the restart voice line plays, and true once it has
        // finished or when there is none.
        if (state == State.RESTART)
        {
            if (activeNight.restartLoc.IsValid)
            {
                UIChair.ShowSubtitle(activeNight.restartLoc.As<LocalizedStringEntry>());
            }

            if (!string.IsNullOrEmpty(activeNight.restartVO))
            {
                StartCoroutine(PlayVOAndTriggerWhenDone(activeNight.restartVO));
            }
            else
            {
                iSoundDone = true;
            }
        }
        else
        {
            subtitleTime = 0;
            UIChair.HideSubtitle();
        }

        lastFrameDanger = false;

        CameraController.instance.KillBloom();

        HouseAudio.instance.KillVO();

        // NOTE: 2016-12-15 - make first page check for first night and first start always have a page
        if (night == 1 && CollectionManager.instance.GetNumCollected("page") == 0)
        {
            // This extra page counts toward IsAllPagesCollected and lets the page-count test for
            // the continue offer pass on night 1.
            CollectionManager.instance.CollectOne("page", "fakeTutorialPage");
        }
    }

    /// <summary>
    /// Enter handler for RESTART_WITH_SAVED_PROGRESS after a rewarded ad. Unlike StartOver, it
    /// keeps the collection, book, night and typewriter, and resets only hints with saved progress,
    /// the player, loose collectibles, subtitles and effects. Monsters were already reset when
    /// JUMP_SCARE was entered.
    /// </summary>
    private void RestartAfterJumpScareWithPagesAndWhatNot()
    {
        HintManager.instance.ResetChapterSaveProgress();

        // The respawn node is read before PlayerNodeController.Restart runs: the room's safe node
        // if one is set, otherwise the node the player was on. It stays null when the player has
        // no node or room, and RestartPlayer then receives null.
        PlayerNode safePlayerNode = null;
        if (PlayerNodeController.instance.currentNode != null &&
            PlayerNodeController.instance.currentNode.room != null)
        {
            var playerRoom = PlayerNodeController.instance.currentNode.room;
            if (playerRoom != null)
            {
                safePlayerNode = playerRoom.safeNode != null
                    ? playerRoom.safeNode
                    : PlayerNodeController.instance.currentNode;
            }
        }

        // Pooled collectibles go back to their pool, and the others are only deactivated.
        for (var i = 0; i < looseCollectibles.Count; i++)
        {
            if (looseCollectibles[i])
            {
                var pObject = looseCollectibles[i].GetComponent<PoolObject>();
                if (pObject != null)
                {
                    pObject.Despawn();
                }
                else
                {
                    looseCollectibles[i].gameObject.SetActive(false);
                }
            }
        }

        PlayerNodeController.instance.Restart();
        activeNight.RestartPlayer(safePlayerNode);

        scareCam = null;

        subtitleTime = 0;
        UIChair.HideSubtitle();

        killedByMonsterType = Monster.Type.None;
        Monster.someMonsterPouncing = false;

        FindObjectOfType<Player>().Release();
        FindObjectOfType<House>().StartOver();

        lastFrameDanger = false;

        CameraController.instance.KillBloom();
        HouseAudio.instance.KillVO();
    }

    private IEnumerator PlayVOAndTriggerWhenDone(string s)
    {
        // iSoundDone stays false from the start to the end of the named MasterAudio sound.
        iSoundDone = false;
        yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(s));
        iSoundDone = true;
    }

    private void RestartExit()
    {
        UIChair.HideSubtitle();
    }

    private void PlayStateUpdate()
    {
        // Shared by PLAY and FIRST_ROOM. It advances the night clocks, refreshes the danger flag,
        // counts down the timed subtitle, detects the finished book, shows the book once it is
        // picked up, and then lets the night run its events.
        activeNight.timeOfNight += Time.deltaTime;
        activeNight.lightningTimer += Time.deltaTime;

        danger = Monster.IsDangerMonsterActiveAndInPlayerRoom();

        // This runs only in unpaused states, so GetDeltaTime equals Time.deltaTime here. When the
        // time runs out, the subtitle is hidden and its action is completed: a 5-second subtitle
        // ends after 5 seconds of play.
        if (subtitleTime > 0)
        {
            subtitleTime -= instance.GetDeltaTime();
            if (subtitleTime <= 0)
            {
                subtitleTime = 0;
                UIChair.HideSubtitle();

                if (subtitleAction != null)
                {
                    subtitleAction.complete = true;
                }
            }
        }

        // bookComplete stays true afterward, so this runs once per StartOver. The voice line plays
        // at the active camera, and the subtitle shows for 5 seconds.
        if (!bookComplete && IsAllPagesCollected())
        {
            bookComplete = true;
            HouseAudio.instance.Play3dSound(activeNight.bookCompleteVO, CameraController.instance.activeCamera);
            if (activeNight.bookCompleteLoc.IsValid)
            {
                SubtitleText(activeNight.bookCompleteLoc.As<LocalizedStringEntry>(), 5);
            }
        }

        if (!hasBook && CollectionManager.instance.GetNumCollected("book") > 0)
        {
            hasBook = true;
            book.gameObject.SetActive(true);
        }

        activeNight.UpdateNightEvents();
    }

    private void SpecialRestartExit()
    {
        UIChair.HideSubtitle();
    }

    private void FirstRoomStateUpdate()
    {
        PlayStateUpdate();
    }

    private void IntroductionStateEnter()
    {
        // Look targets stay locked while the intro dialog is open. The dialog's button calls
        // Resume, which the INTRODUCTION rule turns into FIRST_ROOM.
        PlayerNodeController.instance.LockAllLookyLoos(true);

        // NOTE: 2016-12-15 - make first page check for first night and first start always have a page
        if (night == 1 && CollectionManager.instance.GetNumCollected("page") == 0)
        {
            CollectionManager.instance.CollectOne("page", "fakeTutorialPage");
        }

        if (!string.IsNullOrEmpty(activeNight.introVO))
        {
            MasterAudio.PlaySound(activeNight.introVO);
        }

        if (activeNight.introTextRef.IsValid)
        {
            UIChair.DoDialog1B(activeNight.chapterTextRef.As<LocalizedStringEntry>(),
                activeNight.introTextRef.As<LocalizedStringEntry>(), Resume,
                dialogButtonLabelRef.As<LocalizedStringEntry>());
            UIChair.SetRotation();
        }

        // freeing stays true until the asset unload finishes, and it blocks the click that would
        // end the introduction.
        StartCoroutine(FreeUnused());
    }

    public IEnumerator FreeUnused()
    {
        freeing = true;
        yield return Resources.UnloadUnusedAssets();
        freeing = false;
    }

    private void IntroductionStateExit()
    {
        // Unlocks the look targets and closes the intro dialog, whether the introduction ended by
        // a click, the dialog button or PauseToggle.
        PlayerNodeController.instance.LockAllLookyLoos(false);

        var _length = buttonLoos == null ? 0 : buttonLoos.Length;
        for (var i = 0; i < _length; i++)
        {
            PlayerNodeController.instance.RemoveFromActiveNodes(buttonLoos[i]);
        }

        dailogScreenRef.Despawn(false);

        UIChair.HideDialog1B();

        // cinematic is over, reset our clock to when the player plays
        activeNight.timeOfNight = 0;
    }

    private void PlayStateEnter()
    {
        // Also runs when PAUSE returns to PLAY, and after a jump scare leads back to PLAY, which
        // unlocks the targets locked in PounceStateEnter.
        PlayerNodeController.instance.LockAllLookyLoos(false);
    }

    private void PlayStateExit()
    {
        UIChair.HideSubtitle();
    }

    private void PauseStateEnter()
    {
        // The pause menu buttons map to Resume, which returns to lastState, and to RetryButton,
        // which sets iReset for a full START. Subtitle visibility is remembered so PauseStateExit
        // can show it again, and all MasterAudio sound stays paused until then.
        UIChair.OpenPauseMenu(Resume, RetryButton, activeNight.introTextRef.As<LocalizedStringEntry>());
        UIChair.SetRotation();

        wasSubTitleActive = UIChair.IsSubtitleOn();

        if (wasSubTitleActive)
        {
            UIChair.HideSubtitle();
        }

        MasterAudio.PauseEverything();
    }

    private void PauseStateExit()
    {
        var _length = buttonLoos == null ? 0 : buttonLoos.Length;
        for (var i = 0; i < _length; i++)
        {
            PlayerNodeController.instance.RemoveFromActiveNodes(buttonLoos[i]);
        }

        optionsScreenRef.Despawn(false);

        if (wasSubTitleActive)
        {
            UIChair.ShowSubtitle();
        }

        MasterAudio.UnpauseEverything();

        UIChair.HideAll();
    }

    private void CapturingEnter()
    {
        // Monsters are reset as soon as the night is won, and the state then waits for
        // victoryAnimationComplete.
        ResetAllMonsters();
        StopRecording(true);
    }

    private void VictoryStateEnter()
    {
        UIChair.HideSubtitle();
        // With totalNights at 5, nights 0 to 3 show the win screen, which WinScreenComplete ends.
        // Nights 4 and above bloom out instead, and stateTimer at 98 makes the VICTORY rule fire
        // about 2 seconds later.
        if (night < totalNights - 1)
        {
            UIChair.DoWinScreen(activeNight.victoryTitle,
                activeNight.victoryTexts,
                WinScreenComplete);
        }
        else
        {
            CameraController.instance.BloomOut(0f, 2f, 5f);
            stateTimer = 98;
        }
    }

    private void VictoryStateUpdate()
    {
        activeNight.UpdateVictoryEvents();
    }

    private void VictoryStateExit()
    {
        UIChair.HideSubtitle();
        // AdvanceNight increments night and sets iReset. UpdateRules has already cleared the
        // inputs this frame, so iReset survives to the next pass. On the final night, it also
        // loads the menu scene.
        AdvanceNight();

        if (optionsScreenRef.isValid)
        {
            optionsScreenRef.Despawn(false);
        }

        MasterAudio.StopEverything();

        // night has already been advanced by this point, so this tests the index of the next
        // night.
        if (night < totalNights - 1)
        {
            UIChair.HideWinScreen(0);
        }
    }

    private void PounceStateEnter()
    {
        // Look targets stay locked through the scare until PlayStateEnter unlocks them on the
        // return to PLAY.
        PlayerNodeController.instance.LockAllLookyLoos(true);
        StartRecording();
    }

    private void JumpScareStateEnter()
    {
        if (scareCam == null)
        {
            Debug.LogError("no scare cam");
        }
        else
        {
            scareCam.gameObject.SetActive(true);
            scareCam.SetCamerasByMode();
        }

        // Logs the death, with a separate event if the player was hiding, and counts it in
        // nightDeaths. AdvanceNight reports nightDeaths per chapter and then zeroes it.
        Analytics.CustomEvent("PlayerDeaths_" + night, null);
        if (PlayerNodeController.instance.currentNode != null &&
            PlayerNodeController.instance.currentNode.player != null &&
            PlayerNodeController.instance.currentNode.player.IsHiding())
        {
            Analytics.CustomEvent("PlayerDeathsWhileHiding_" + night, null);
        }

        nightDeaths++;

        ResetAllMonsters();
    }

    private void JumpScareStateExit()
    {
        if (scareCam != null)
        {
            scareCam.gameObject.SetActive(false);
        }

        StopRecording();
    }

    //PUBLIC STATE FUNCTIONS
    internal bool paused
    {
        // GetDeltaTime returns zero in these states, except VICTORY, which it checks first.
        get { return state == State.PAUSE || state == State.SHARE_SCARE || state == State.VICTORY || state == State.RESTART || state == State.INTRODUCTION || state == State.WAIT_FOR_AD_OFFER; }
    }

    public bool IsVictory()
    {
        return state == State.VICTORY;
    }

    public bool IsPlaying()
    {
        return state == State.PLAY || state == State.FIRST_ROOM;
    }

    public void Win()
    {
        iVictory = true;
    }

    public void PauseToggle()
    {
        // Sets both flags, and only the rule for the current state reads the matching one. The
        // same call therefore pauses PLAY or FIRST_ROOM, resumes from PAUSE and ends INTRODUCTION.
        iPause = true;
        iUnPause = true;
    }

    private void OnApplicationPause(bool b)
    {
        // Raises a pause request on both pause and resume notifications unless already paused. It
        // takes effect only in PLAY or FIRST_ROOM, outside night 5.
        if (state != State.PAUSE)
        {
            iPause = true;
        }
    }

    public void Pause()
    {
        iPause = true;
    }

    public void Resume()
    {
        iUnPause = true;
    }

    public void Pounce()
    {
        iJumpScare = true;
    }

    public void JumpScare(JumpScareCam m, Monster.Type killedBy)
    {
        //Share Analytics...
        Analytics.CustomEvent(killedBy + "_" + night, null);

        // Storing the camera lets MONSTER_POUNCE move on to JUMP_SCARE on the next pass.
        killedByMonsterType = killedBy;

        scareCam = m;
    }

    public void WinScreenComplete()
    {
        // With stateTimer at 97, the VICTORY timeout of 100 fires about 3 seconds later, which
        // matches the 3-second bloom and fade passed here.
        stateTimer = 97;
        CameraController.instance.BloomIn(3);
        UIChair.HideWinScreen(3);
    }

    public void messageSender(string msg)
    {
        // Unity's SendMessage calls the method named msg on every component of this GameObject.
        SendMessage(msg);
    }

    public void BackToMainMenu()
    {
        // Despawns the share screen and clears the monsters, then runs the current state's exit
        // handler through LeaveLevel before loading the menu scene.
        shareScreenRef.Despawn(false);

        Monster.DestroyList();

        LeaveLevel();
        Application.LoadLevel("MainWithChapters_AdMob");
    }

    public void RetryButton()
    {
        iReset = true;
    }

    public void RestartButton()
    {
        iRestart = true;
    }

    public void SubtitleText(LocalizedStringEntry s, float t, NightAction evt = null)
    {
        // finish previous speech
        if (subtitleTime > 0 && subtitleAction != null)
        {
            subtitleAction.complete = true;
        }

        UIChair.ShowSubtitle(s);
        subtitleTime = t;
        subtitleAction = evt;
    }

    public void VictoryText(LocalizedStringEntry s, float t, NightAction evt = null)
    {
        // no more victory text during 3d
    }

    public int GetNightIndex()
    {
        return night;
    }

    public void CaptureMonster(Monster m)
    {
        activeNight.CaptureMonster(m);
    }

    public void AdvanceNight()
    {
        // Read before night is incremented, so the analytics and the ad registration see the
        // furthest level reached before this win.
        var furthestLevel = PlayerPrefs.GetInt("FurthestLevel", 0);

        HintManager.instance.ResetChapter();

        LevelCompleteAnalytics(night, furthestLevel);

        nightDeaths = 0;

        // register them only if it's the first time they play
        GoogleMobileAdsManager.Instance.RegisterLevel(furthestLevel);

        // Interstitials are requested only after winning nights 0 to 3, and only when ads can
        // play.
        if (GoogleMobileAdsManager.CanPlayAds && night <= 3)
        {
            GoogleMobileAdsManager.Instance.RequestInterstitial("AD_UNIT_ID_1", "AD_UNIT_ID_2");
        }

        // iReset makes the next UpdateRules force START and zero nightDeaths. When this is called
        // from VictoryStateExit, the state is already START, so StartOver does not run a second
        // time.
        night++;
        iReset = true;

        // NOTE: 2016-12-20 - Load title if you've completed Chapter 5 and not seen Chapter 6 yet
        // Only where there is a Chapter 6; past the final chapter the branch below resets to 0.
        if (night == 6 && night <= totalNights && !GoogleMobileAdsManager.HasWatchedBonusChapterMovie)
        {
            // bit of cludgy code
            if (uiRef.isValid)
            {
                uiRef.Despawn(false);
            }

            if (optionsScreenRef.isValid)
            {
                optionsScreenRef.Despawn(false);
            }

            Monster.DestroyList();
            PlayerPrefs.SetInt("CurrentLevel", night);
            // Execution continues after this call, so the branches below still run. With
            // totalNights at 6 and night now 6, CurrentLevel 6 is stored again and the preferences
            // are saved.
            Application.LoadLevel("MainWithChapters_AdMob");
        }

        // Past the last night, progress wraps to night 0 for the next session: with totalNights at
        // 5, winning night 5 makes night 6 and stores CurrentLevel 0. FurthestLevel is not updated
        // on this path.
        if (night > totalNights)
        {
            // bit of cludgy code
            if (uiRef.isValid)
            {
                uiRef.Despawn(false);
            }

            if (optionsScreenRef.isValid)
            {
                optionsScreenRef.Despawn(false);
            }

            Monster.DestroyList();
            PlayerPrefs.SetInt("CurrentLevel", 0);
            Application.LoadLevel("MainWithChapters_AdMob");
        }
        else
        {
            PlayerPrefs.SetInt("CurrentLevel", night);
            // FurthestLevel only grows: replaying night 1 with FurthestLevel at 4 leaves it at 4.
            if (night > furthestLevel)
            {
                PlayerPrefs.SetInt("FurthestLevel", night);
            }

            PlayerPrefs.Save();
        }
    }

    public float GetDeltaTime()
    {
        // Victory keeps real time even though VICTORY is listed in paused, while every other
        // paused state freezes time at zero.
        if (IsVictory())
        {
            return Time.deltaTime;
        }

        if (paused)
        {
            return 0;
        }

        return Time.deltaTime;
    }

    public Night GetNight()
    {
        return activeNight;
    }

    public int GetPagesToWin()
    {
        if (activeNight)
        {
            return activeNight.pagesToWin;
        }

        return 0;
    }

    public bool IsAllPagesCollected()
    {
        // Returns false when either the night or the collection manager is missing.
        if (activeNight == null)
        {
            return false;
        }

        if (CollectionManager.instance == null)
        {
            return false;
        }

        var pages = CollectionManager.instance.GetNumCollected("page");
        var needed = activeNight.pagesToWin;

        // This is an exact match: with pagesToWin at 5, five pages return true and six return
        // false.
        return pages == needed;
    }

    public bool InFirstRoom()
    {
        return state == State.FIRST_ROOM;
    }

    public void LeaveLevel()
    {
        // Runs the exit handler of the state that was current after the last frame. The night then
        // tears itself down, and the UI objects are despawned if still valid.
        StateExit();
        activeNight.ExitNight();

        if (uiRef.isValid)
        {
            uiRef.Despawn(false);
        }

        if (optionsScreenRef.isValid)
        {
            optionsScreenRef.Despawn(false);
        }
    }


    private void StartRecording()
    {
        if (showPicInPic && !testStatic)
        {
            testStatic = true;
        }

        if (CameraController.instance.mode == CameraController.Mode.VR)
        {
            return;
        }

        if (Application.isEditor)
        {
            return;
        }

        if (!recordDanger || isRecordDangerWithPhoto
        )
        {
            return;
        }
    }

    private void StopRecording(bool discard = false)
    {
    }

    public void AddLooseCollectible(Collectible c)
    {
        looseCollectibles.Add(c);
    }

    public void RemoveLooseCollectible(Collectible c)
    {
        // Unknown collectibles are ignored. A tracked one has its look target removed from the
        // node controller, then goes back to its pool or is hidden.
        if (looseCollectibles.Contains(c))
        {
            PlayerNodeController.instance.RemoveDisconnectedLoo(c.GetComponent<LookyLoo>());

            looseCollectibles.Remove(c);

            var pObject = c.GetComponent<PoolObject>();
            if (pObject != null)
            {
                pObject.Despawn();
            }
            else
            {
                c.gameObject.SetActive(false);
            }
        }
    }

    private void ResetAllMonsters()
    {
        // Called on each StartOver, jump scare and capture, so every monster in the static list
        // restarts with timeOfLastDespawn zeroed.
        var monsters = Monster.MonsterArray;
        for (var i = 0; i < monsters.Length; i++)
        {
            monsters[i].Restart();
            monsters[i].timeOfLastDespawn = 0;
        }
    }

    public void EnableUI(bool b)
    {
        uiRef.gameObject.SetActive(b);
    }

    private void DoBackButtonLogic()
    {
        // In active or transitional states this only raises a pause request, which the rules honor
        // only in PLAY or FIRST_ROOM. From pause, share or victory it leaves for the menu.
        switch (state)
        {
            case State.NONE:
            case State.INTRODUCTION:
            case State.FIRST_ROOM:
            case State.PLAY:
            case State.MONSTER_POUNCE:
            case State.JUMP_SCARE:
            case State.RESTART:
            case State.START:
            case State.CAPTURING:
                Pause();
                break;
            case State.PAUSE:
            case State.SHARE_SCARE:
            case State.VICTORY:
                // go to main menu if paused or sharing screen or level complete
                BackToMainMenu();
                break;
            // The remaining states, such as WAIT_FOR_AD_OFFER and the restart-with-progress
            // states, also leave for the menu after logging an error.
            default:

                Debug.LogError("DoBackButtonLogic(): going to main menu, action for state not defined: " +
                               state);
                BackToMainMenu();
                break;
        }
    }

    /// <summary>
    /// Fires only on a first completion: current 2 with furthest 2 logs, because 2 &lt; 3, but
    /// furthest 3 does not. Chapters 1 to 6 also report nightDeaths, and other indices log nothing.
    /// </summary>
    private void LevelCompleteAnalytics(int current, int furthest)
    {
        // NOTE: 2017-02-05 - for now, just log if player has fulfilled requirements for winning a chapter. can compare against quits in analytics and also turn into premier metric in firebase
        if (furthest < current + 1)
        {
            // NOTE: 2017-02-05 - first chapter is 0
            switch (current)
            {
                case 0:
                    Analytics.CustomEvent("TutorialComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    break;
                case 1:
                    Analytics.CustomEvent("ChapterOneComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterOneDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                case 2:
                    Analytics.CustomEvent("ChapterTwoComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterTwoDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                case 3:
                    Analytics.CustomEvent("ChapterThreeComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterThreeDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                case 4:
                    Analytics.CustomEvent("ChapterFourComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterFourDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                case 5:
                    Analytics.CustomEvent("ChapterFiveComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterFiveDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                case 6:
                    Analytics.CustomEvent("ChapterSixComplete", new Dictionary<string, object>
                    {
                        {"current", current},
                        {"furthest", furthest}
                    });
                    Analytics.CustomEvent("ChapterSixDeathsTotal", new Dictionary<string, object>
                    {
                        {"Deaths", nightDeaths}
                    });
                    break;
                default:
                    break;
            }
        }
    }
}
