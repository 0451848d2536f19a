/*
 * A singleton that owns the HUD canvas and its dialogs, reached through static methods. Each Do
 * and Open method calls HideAll, fills one panel and activates it, so opening one closes the
 * others. The subtitle panel is left out of HideAll and can show alongside them. Each frame the
 * canvas's world camera follows CameraController's mode, and while a subtitle is on, LateUpdate
 * keeps moving the canvas to the active camera. The Hide helpers and subtitle methods assume an
 * instance exists, while the others return early without one.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using DALVERO.Core;
using DALVERO.Core.UI;
using DALVERO.SharedCore;

public class UIChair : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy only by that same object.
    /// </summary>
    public static UIChair instance;

    [SerializeField]
    private Camera defautHUDCam;
    [SerializeField]
    private Camera vrHUDCam;
    [SerializeField]
    private ChairDialog dialog1b;
    [SerializeField]
    private ChairDialog dialog2b;
    [SerializeField]
    private TypewriterScreen winScreen;
    [SerializeField]
    private ChairDialog dialogTypewriter;
    [SerializeField]
    private ChairDialog pauseMenu;
    [SerializeField]
    private TextPanel subtitlePanel;
    [SerializeField]
    private GameObject ContinueScreen;

    private Canvas canvas;
    CameraController.Mode lastMode = CameraController.Mode.VR;

    void Awake()
    {
        // A second copy destroys itself before it touches instance or any panel.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        canvas = GetComponentInChildren<Canvas>();

        // Setting the camera here gives the canvas the right camera before the first Update.
        RefreshCamera();

        // instance was set just above, so HideAll's guard passes and every panel starts hidden.
        HideAll();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        RefreshCamera();
    }

    void LateUpdate()
    {
        UpdateRotation();
    }

    void RefreshCamera()
    {
        // Without a CameraController, worldCamera stays as it was.
        if (CameraController.instance != null)
        {
            if (CameraController.instance.mode == CameraController.Mode.VR)
            {
                canvas.worldCamera = vrHUDCam;
            }
            else
            {
                canvas.worldCamera = defautHUDCam;
            }
        }
    }

    public static void HideAll()
    {
        if (instance == null)
            return;

        HideDialog1B();
        HideDialog2B();
        HideWinScreen();
        HideDialogTypewriter();
        HidePauseMenu();
        HideContinueScreen();
    }

    public static void HideDialog1B()
    {
        if (instance.dialog1b != null) instance.dialog1b.gameObject.SetActive(false);
    }

    public static void HideDialog2B()
    {
        if (instance.dialog2b != null) instance.dialog2b.gameObject.SetActive(false);
    }

    public static void HideWinScreen(float dur = 0)
    {
        // dur goes to TypewriterScreen.Hide, which fades over that time when a fader is present.
        if (instance.winScreen != null) instance.winScreen.Hide(dur);
    }

    public static void HideDialogTypewriter()
    {
        if (instance.dialogTypewriter != null) instance.dialogTypewriter.gameObject.SetActive(false);
    }

    public static void HidePauseMenu()
    {
        if (instance.pauseMenu != null) instance.pauseMenu.gameObject.SetActive(false);
    }

    public static void HideContinueScreen()
    {
        if (instance.ContinueScreen != null) instance.ContinueScreen.SetActive(false);
    }

    public static void SetRotation()
    {
        if (instance == null)
            return;

        if (instance.canvas == null)
            return;

        Quaternion rotationToSet = CameraController.instance.activeCamera.transform.rotation;
        // In VR only the yaw is kept: a camera at euler angles (20, 90, 5) gives the canvas (0,
        // 90, 0), so it stays upright.
        if (CameraController.instance.mode == CameraController.Mode.VR)
            rotationToSet.eulerAngles = new Vector3(0, rotationToSet.eulerAngles.y, 0);

        instance.canvas.transform.localPosition = CameraController.instance.activeCamera.transform.localPosition;
        instance.canvas.transform.rotation = rotationToSet;
    }

    public static void DoDialog1B(LocalizedStringEntry title, LocalizedStringEntry body, UnityAction action, LocalizedStringEntry label)
    {
        if (instance == null)
            return;

        // HideAll runs before the null check, so the other panels close even when dialog1b is
        // missing.
        HideAll();

        if (instance.dialog1b == null)
            return;

        instance.dialog1b.Clear();
        instance.dialog1b.SetTitle(title);
        instance.dialog1b.SetBody(body);
        instance.dialog1b.SetButtonAction(action, 0);
        instance.dialog1b.SetButtonLabel(label, 0);
        instance.dialog1b.UpdateMapMarkers();
        instance.dialog1b.gameObject.SetActive(true);
    }

    /// <summary>
    /// The labels default to null and go to SetButtonLabel unchanged.
    /// </summary>
    public static void DoDialog2B(LocalizedStringEntry title, LocalizedStringEntry body, UnityAction action1, UnityAction action2, LocalizedStringEntry label1=null, LocalizedStringEntry label2=null)
    {
        if (instance == null)
            return;

        HideAll();

        if (instance.dialog2b == null)
            return;

        instance.dialog2b.Clear();
        instance.dialog2b.SetTitle(title);
        instance.dialog2b.SetBody(body);
        instance.dialog2b.SetButtonAction(action1, 0);
        instance.dialog2b.SetButtonLabel(label1, 0);
        instance.dialog2b.SetButtonAction(action2, 1);
        instance.dialog2b.SetButtonLabel(label2, 1);
        instance.dialog2b.gameObject.SetActive(true);
    }

    public static void DoWinScreen(ManagedEntryRef titleRef, List<ManagedEntryRef> winTextRefs, System.Action continueAction)
    {
        if (instance == null)
            return;

        HideAll();

        if (instance.winScreen == null)
            return;

        instance.winScreen.Show(titleRef, winTextRefs, continueAction);
        // Places the canvas in front of the camera when the win screen opens. After that it only
        // follows the camera while a subtitle is on.
        SetRotation();
    }
    public static void DoContinueScreen()
    {
        if (instance == null)
            return;

        HideAll();

        if (instance.ContinueScreen == null)
            return;

        instance.ContinueScreen.SetActive(true);
    }

    public static void DoDialogTypewriter(LocalizedStringEntry title, LocalizedStringEntry body, UnityAction action, LocalizedStringEntry label)
    {
        if (instance == null)
            return;

        HideAll();

        if (instance.dialogTypewriter == null)
            return;

        instance.dialogTypewriter.Clear();
        instance.dialogTypewriter.SetTitle(title);
        instance.dialogTypewriter.SetBody(body);
        instance.dialogTypewriter.SetButtonAction(action, 0);
        instance.dialogTypewriter.SetButtonLabel(label, 0);
        instance.dialogTypewriter.gameObject.SetActive(true);
    }

    public static void OpenPauseMenu(UnityAction reset, UnityAction retry, LocalizedStringEntry body)
    {
        if (instance == null)
        {
            return;
        }

        HideAll();

        if (instance.pauseMenu == null)
        {
            return;
        }

        // Unlike the other dialogs, the pause menu is not cleared first, so anything not set here
        // keeps its earlier value. Button 0 resets and button 1 retries.
        instance.pauseMenu.SetButtonAction(reset, 0);
        instance.pauseMenu.SetButtonAction(retry, 1);
        instance.pauseMenu.SetBody(body);
        instance.pauseMenu.gameObject.SetActive(true);
        instance.pauseMenu.UpdateMapMarkers();
    }

    public static void ShowSubtitle(LocalizedStringEntry msg, float timeBetweenCharacters = 0.15f)
    {
        // A null msg makes TextPanel return without change, so the panel stays as it was.
        if (instance.subtitlePanel != null)
        {
            instance.subtitlePanel.MakeActive(msg, timeBetweenCharacters);
        }
    }

    public static void ShowSubtitle()
    {
        // Reactivates the panel with whatever content it already holds.
        if (instance.subtitlePanel != null)
        {
            instance.subtitlePanel.gameObject.SetActive(true);
        }
    }

    public static void HideSubtitle()
    {
        if (instance.subtitlePanel != null)
        {
            instance.subtitlePanel.gameObject.SetActive(false);
        }
    }

    public static bool IsSubtitleOn()
    {
        if (instance.subtitlePanel != null)
        {
            // activeSelf ignores the parents, so this reads true even when an ancestor is
            // inactive.
            return instance.subtitlePanel.gameObject.activeSelf;
        }
        return false;
    }

    void UpdateRotation() {
        if (IsSubtitleOn()) {
            SetRotation();
        }
    }
}
