/*
 * Parents a HUD to a chosen object at a fixed offset below it and keeps its panel facing that
 * object. Each Update reads the object's pitch: within one band the HUD detaches and stays put in
 * the world while the panel eases down, and otherwise it reattaches and eases back to its start
 * pose. Start records the start positions that Hide returns to.
 */
using UnityEngine;

public class UIHUDManager : MonoBehaviour 
{
    [SerializeField] private GameObject attachToObject;

    private Transform HUDPanel;
    private Vector3 startTransformLocalPosition;
    private Vector3 startHUDPanelLocalPosition;
    /// <summary>
    /// The HUD sits 2.7 units below the attached object, along its local y axis.
    /// </summary>
    private float verticalOffset = -2.7f;

    private void Start()
    {
        // Sets the start pose the rest depends on; Hide eases the local position back to this
        // value.
        transform.parent = attachToObject.transform;
        transform.localPosition = new Vector3(0f, verticalOffset, 0f);
        transform.localRotation = Quaternion.identity;

        startTransformLocalPosition = transform.localPosition;
        HUDPanel = transform.FindChild("HUD Panel");
        startHUDPanelLocalPosition = HUDPanel.localPosition;
    }

    private void Update()
    {
        HUDPanel.LookAt(attachToObject.transform);

        Vector3 attachToObjectEulerAngles = attachToObject.transform.eulerAngles;
        // Unity reports x from 0 to 360, so 270 to 330 means pitched upward by 30 to 90 degrees.
        if (attachToObjectEulerAngles.x < 330f && attachToObject.transform.eulerAngles.x > 270f)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        if (transform.parent != null)
        {
            // Unparenting keeps the world pose, so the HUD stops following the object while shown.
            transform.parent = null;
        }

        // The easing factor deltaTime*5 covers about 8% of the remaining gap per frame at 60
        // frames a second, so the panel settles 0.3 units below its start without snapping.
        HUDPanel.localPosition = Vector3.Lerp(HUDPanel.localPosition, new Vector3(startHUDPanelLocalPosition.x, startHUDPanelLocalPosition.y - 0.3f, startHUDPanelLocalPosition.z), Time.deltaTime * 5f);
    }

    private void Hide()
    {
        if (transform.parent == null)
        {
            // Reparenting happens before the easing, so the local rotation and position below are
            // relative to the object again.
            transform.parent = attachToObject.transform;
        }

        if (transform.localRotation != Quaternion.identity)
        {
            transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.identity, Time.deltaTime * 5f);
        }

        if (transform.localPosition != startTransformLocalPosition)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, startTransformLocalPosition, Time.deltaTime * 5f);
        }

        if (HUDPanel.localPosition != startHUDPanelLocalPosition)
        {
            HUDPanel.localPosition = Vector3.Lerp(HUDPanel.localPosition, startHUDPanelLocalPosition, Time.deltaTime * 5f);
        }
    }

}
