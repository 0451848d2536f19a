/*
 * Each LateUpdate, while a controller is connected, controller 0 is asked to match this object's
 * orientation against a target transform.
 */
using UnityEngine;
using Merge;

public class MatchControllerOrientation : MonoBehaviour
{
    public Transform targetTransform;

    private void Start()
    {
        // An inspector-assigned target is kept; otherwise it falls back to CameraController's
        // active camera, then to the main camera.
        if (targetTransform == null)
        {
            if (CameraController.instance)
            {
                targetTransform = CameraController.instance.activeCamera;
            }
            else
            {
                targetTransform = Camera.main.transform;
            }
        }
    }

    private void LateUpdate()
    {
        if (MSDK.Instance.IsControllerConnected())
        {
            MSDK.Instance.GetController(0).MatchControllerOrientation(gameObject, targetTransform);
        }
    }
}
