using UnityEngine;

/// <summary>
/// Shows a monster's jump scare for length seconds, through the camera that fits the display mode.
/// </summary>
public class JumpScareCam : MonoBehaviour
{
    public float length = 3f;
    public Camera normalCamera;
    public Camera vrCamera;

    public void SetCamerasByMode()
    {
        var vr = CameraController.instance.mode == CameraController.Mode.VR;
        normalCamera.gameObject.SetActive(!vr);
        vrCamera.gameObject.SetActive(vr);
    }
}
