using UnityEngine;
using System.Collections;

public class HouseAudioLooper : MonoBehaviour {
    public string loopingSoundGroup;

    /// <summary>
    /// Runs on every enable, so each disable and enable stops and restarts the loop.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(PlaySoundInAFrame());
    }

    IEnumerator PlaySoundInAFrame()
    {
        //we need to wait a frame for Awake() to run on HouseAudio
        yield return 0;
        HouseAudio.instance.Play3dSound(loopingSoundGroup, transform);
    }

    void OnDisable()
    {
        // HouseAudio may already be destroyed when this is disabled.
        if (HouseAudio.instance)
            HouseAudio.instance.StopSoundsOnTransform(transform);
    }
}
