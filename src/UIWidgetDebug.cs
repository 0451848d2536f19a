/*
 * Toggles a world-space debug canvas with the D key or the controller's Square button, placing it
 * in front of a raycast camera when shown. Awake looks up a text object and a camera by name and
 * builds a short system log once, with the controller count read at that moment.
 */
using UnityEngine;
using Merge;

public class UIWidgetDebug : MonoBehaviour
{
    [SerializeField]
    private struct Log
    {
        public string logString;
        public string stackTrace;
        public LogType type;
    };

    public enum DebugState
    {
        Log,
        System
    };

    public DebugState debugState;
    private UnityEngine.UI.Text debugTxt;
    private string systemLogString;
    private Canvas canvas;
    private Camera _camRaycast;
    private bool visible = true;

    private void Awake()
    {
        // Both lookups by name need these objects active in the scene when Awake runs.
        debugTxt = GameObject.Find("DebugTxt").GetComponent<UnityEngine.UI.Text>();
        debugTxt.text = string.Empty;

        canvas = gameObject.GetComponent<Canvas>();
        _camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
        systemLogString = GetSystemLog();
    }

    private void Update()
    {
        // GetController falls back to a placeholder, so the button check runs even with no
        // controller counted.
        if (Input.GetKeyDown("d") || MSDK.Instance.GetController().GetButtonDown("Square"))
        {
            Show(!visible);
        }
    }

    private string GetSystemLog()
    {
        string log = string.Empty;
        log += "<b><color=silver>\n****** Merge System Log ******\n\n</color></b>";
        log += "Controller Count: " + Singleton<MSDK>.Instance.ControllerCount;
        return log;
    }

    public void Show(bool show)
    {
        canvas.enabled = show;
        if (show)
        {
            PositionInScene();
        }

        visible = !visible;
    }

    private void PositionInScene()
    {
        // Placed 3 units along the raycast camera's forward, then turned so its forward points
        // from the main camera toward the panel.
        transform.position = _camRaycast.transform.position + _camRaycast.transform.forward * 3f;
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position);
    }
}
