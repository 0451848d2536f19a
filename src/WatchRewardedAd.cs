/*
 * Button handler that passes clicks, or Trigger calls, to LevelLogic's ShowSavedProgressVideo.
 */
using UnityEngine;

public class WatchRewardedAd : MonoBehaviour
{
    public void ButtonClicked()
    {
        LevelLogic.instance.ShowSavedProgressVideo();
    }

    public void Trigger()
    {
        this.ButtonClicked();
    }
}
