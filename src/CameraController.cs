using UnityEngine;

/// <summary>
/// The player's camera rig: the camera for LevelLogic's display mode, and the bloom that whites the
/// view out and brings it back.
/// </summary>
public class CameraController : MonoBehaviour
{
    public enum Mode
    {
        VR,
        Normal
    }

    public static CameraController instance;

    public Transform normalCamera;
    public Transform vrCamera;

    private float bloomFrom;
    private float bloomTo;
    private float bloomDelay;
    private float bloomDuration;
    private float bloomTime;

    public float bloom { get; private set; }

    public Mode mode
    {
        get { return LevelLogic.instance ? LevelLogic.instance.mode : Mode.Normal; }
    }

    public Transform activeCamera
    {
        get { return mode == Mode.VR ? vrCamera : normalCamera; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        bloomTime += Time.deltaTime;
        var t = bloomDuration > 0 ? (bloomTime - bloomDelay) / bloomDuration : 1;
        bloom = Mathf.Lerp(bloomFrom, bloomTo, t);
    }

    public void KillBloom()
    {
        bloom = 0;
        BloomTo(0, 0, 0);
    }

    /// <summary>
    /// Whites the view out to the intensity over the duration, after the delay.
    /// </summary>
    public void BloomOut(float delay, float duration, float intensity)
    {
        BloomTo(delay, duration, intensity);
    }

    public void BloomIn(float duration)
    {
        BloomTo(0, duration, 0);
    }

    private void BloomTo(float delay, float duration, float intensity)
    {
        bloomFrom = bloom;
        bloomTo = intensity;
        bloomDelay = delay;
        bloomDuration = duration;
        bloomTime = 0;
    }
}
