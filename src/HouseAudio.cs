using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// The house's sounds, played through MasterAudio. voGroups names the sound groups that are voice
/// lines.
/// </summary>
public class HouseAudio : MonoBehaviour
{
    public static HouseAudio instance;

    public List<string> voGroups = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    public void Play3dSound(string soundGroup, Transform t)
    {
        MasterAudio.PlaySound3DFollowTransform(soundGroup, t);
    }

    public void StopSoundsOnTransform(Transform t)
    {
        MasterAudio.StopAllSoundsOfTransform(t);
    }

    public void KillVO()
    {
        foreach (var group in voGroups)
        {
            MasterAudio.StopAllOfSound(group);
        }
    }
}
