using UnityEngine;

/// <summary>
/// The running game's settings: the display mode that the camera and the menu follow, reverse touch
/// controls, and the offers of the menu.
/// </summary>
public class LevelLogic : MonoBehaviour
{
    public static LevelLogic instance;

    public CameraController.Mode mode = CameraController.Mode.Normal;
    public bool reverseControls;
    public GameObject offersDialog;
    public GameObject vrOptions;
    public string savedProgressAdUnitId = "AD_UNIT_ID_3";

    public bool loading
    {
        get { return Application.isLoadingLevel; }
    }

    /// <summary>
    /// Sets the system up before the first scene: the ads manager lives through every scene load.
    /// </summary>
    public static void InitializeSystem()
    {
        if (GoogleMobileAdsManager.Instance == null)
        {
            new GameObject("GoogleMobileAdsManager").AddComponent<GoogleMobileAdsManager>();
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public void SetReverseTouch(bool b)
    {
        reverseControls = b;
    }

    public void HideOffers()
    {
        if (offersDialog)
        {
            offersDialog.SetActive(false);
        }
    }

    public void ShowVROptions()
    {
        if (vrOptions)
        {
            vrOptions.SetActive(true);
        }
    }

    /// <summary>
    /// Requests the rewarded video that keeps the player's progress. It shows once it has loaded.
    /// </summary>
    public void ShowSavedProgressVideo()
    {
        GoogleMobileAdsManager.Instance.RequestRewardBasedVideo(savedProgressAdUnitId, savedProgressAdUnitId);
        GoogleMobileAdsManager.Instance.ShowRewardBasedVideo();
    }
}
