/*
 * A persistent single-instance hub for controller access, touch input and launch-link parameters.
 * InitControllers must run before IsControllerConnected or ControllerCount report anything, and
 * GetController builds per-index controller objects lazily from that count. Update splits screen
 * touches into left and right events, opens the start link on a Home release, then pumps MergeCom.
 * OpenedWithURL parses a link's query into static flags and raises URLParametersReceived with
 * every pair.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Merge
{
    public class MSDK : Singleton<MSDK>
    {
        public delegate void ControllerDelegate(int controllerNum);

        public delegate void URLParametersReceivedDelegate(List<KeyValuePair<string, string>> urlList);

        /// <summary>
        /// Static, so subscribers stay attached to the event itself rather than to an instance and
        /// must remove themselves.
        /// </summary>
        public static event URLParametersReceivedDelegate URLParametersReceived;

        public event ControllerDelegate OnControllerConnected;

        public event ControllerDelegate OnControllerDisconnected;

        public event ControllerDelegate OnControllerCalibrated;

        public delegate void VoidDelegate();
        public static event VoidDelegate TriggerLeftTouchDown;
        public static event VoidDelegate TriggerRightTouchDown;

        public static bool VRMode { get; private set; }
        public static bool UniversalMenu { get; private set; }
        public static string OriginatingAppURI { get; private set; }

        public List<MergeController> controllerList = new List<MergeController>();
        /// <summary>
        /// Static and never cleared, so once any caller has run InitControllers, every later query
        /// reports the native state.
        /// </summary>
        static bool ControllersInitialized = false;
        /// <summary>
        /// One shared object with index -1, returned for any index with no counted controller so
        /// callers need not null-check.
        /// </summary>
        MergeController placeholderController = null;

        public bool paused { get; private set; }

        /// <summary>
        /// Sets the Singleton base's flags: create the instance on first access, allow only one,
        /// and keep it across scene loads.
        /// </summary>
        public MSDK()
        {
            singletonAutoCreateInstance = true;
            singletonEnforceSingleInstance = true;
            singletonPersistInstance = true;
        }

        public void InitControllers()
        {
            MergeCom.PerformSyvoNoControllerInit();
            ControllersInitialized = true;
        }

        public bool IsControllerConnected()
        {
            return ControllersInitialized && MergeCom.IsControllerConnected();
        }

        /// <summary>
        /// Asks the native layer each time it is read; it is 0 until InitControllers has run.
        /// </summary>
        public int ControllerCount
        {
            get
            {
                if (ControllersInitialized)
                    return MergeCom.QueryNumControllersConnected();
                else
                    return 0;
            }
        }

        /// <summary>
        /// Only the event matching the state fires; a null event is skipped, so unsubscribed states
        /// are ignored.
        /// </summary>
        public void TriggerControllerEvent(bool isConnected, int controllerNum)
        {
            if (OnControllerConnected != null)
            {
                if (isConnected) OnControllerConnected(controllerNum);
            }
            if (OnControllerDisconnected != null)
            {
                if (!isConnected) OnControllerDisconnected(controllerNum);
            }
        }

        public void TriggerCalibratedEvent(bool isCalibrated, int controllerNum)
        {
            if (OnControllerCalibrated != null)
            {
                if (isCalibrated) OnControllerCalibrated(controllerNum);
            }
        }

        public static Quaternion UserBaseOrientation { get; private set; }
        public static float UserBaseHeading { get; private set; }
        /// <summary>
        /// Example with an empty list and a count of 2: GetController(1) pads the list to [null,
        /// c1]; a later GetController(0) finds a null slot and stores a new controller at 0. Asking
        /// for index 2 then returns the placeholder.
        /// </summary>
        public MergeController GetController(int index = 0)
        {
            if (controllerList.Count > index && controllerList[index] != null)
                return controllerList[index];
            else
            {
                // The list grows with empty slots, so the new controller lands at its index.
                if (ControllerCount >= index + 1)
                {
                    MergeController newController = new MergeController(index);
                    while (controllerList.Count <= index) controllerList.Add(null);
                    controllerList[index] = newController;
                    return newController;
                }
                else
                {
                    if (placeholderController == null)
                    {
                        placeholderController = new MergeController(-1);
                    }
                    return placeholderController;
                }
            }
        }

        public static float IPDLeft { get; private set; }
        public static float IPDRight { get; private set; }

        public static bool HasSeenHealthAndSafety { get; private set; }

        public static DateTime StartTime { get; private set; }
        public static string CurrentAppURI { get; set; }
        public static string MergeStartURI { get; private set; }

        public void OpenedWithURL(string message)
        {
            String[] urlParts = message.Split('?');
            if (urlParts.Length > 1)
            {
                String[] paramsStrings = urlParts[1].Split('&');
                List<KeyValuePair<string, string>> urlList = new List<KeyValuePair<string, string>>();
                foreach (String paramString in paramsStrings)
                {
                    // For "a=b=c" only "a" and "b" are kept; text after a second '=' is lost.
                    String[] keyAndValue = paramString.Split('=');
                    if (keyAndValue.Length > 1)
                    {
                        String key = keyAndValue[0];
                        String val = keyAndValue[1];

                        urlList.Add(new KeyValuePair<string, string>(key, val));

                        // Keys and values are compared in lower case; any value other than true or
                        // false leaves the flag as it was.
                        if ((key.ToLower().Equals("vrmode")) && (val.ToLower().Equals("true")))
                        {
                            VRMode = true;
                        }
                        if ((key.ToLower().Equals("vrmode")) && (val.ToLower().Equals("false")))
                        {
                            VRMode = false;
                        }
                        if ((key.ToLower().Equals("universalmenu")) && (val.ToLower().Equals("true")))
                        {
                            UniversalMenu = true;
                        }
                        if ((key.ToLower().Equals("universalmenu")) && (val.ToLower().Equals("false")))
                        {
                            UniversalMenu = false;
                        }
                        if ((key.ToLower().Equals("hasseenhealthandsafety")) && (val.ToLower().Equals("true")))
                        {
                            HasSeenHealthAndSafety = true;
                        }
                        if ((key.ToLower().Equals("hasseenhealthandsafety")) && (val.ToLower().Equals("false")))
                        {
                            HasSeenHealthAndSafety = false;
                        }
                        if (key.ToLower().Equals("originatingappuri"))
                        {
                            // The value is stored lower-cased, while the key itself is matched
                            // case-insensitively.
                            OriginatingAppURI = val.ToLower();
                        }
                    }
                }
                // Fires once, with every parameter of the link.
                if (URLParametersReceived != null)
                {
                    URLParametersReceived(urlList);
                }
            }
        }

        void Start()
        {
        }

        void OnApplicationFocus(bool focusStatus)
        {
        }

        /// <summary>
        /// The native layer is initialised here, before any Update can call MergeCom.Update.
        /// </summary>
        void Awake()
        {
            MergeCom.Init();

            MergeStartURI = "syvonocommergestart";
        }

        void Update()
        {
            ProcessTouch();

            // The count is checked first so the Home button is read from a real controller 0, not
            // the placeholder.
            if (ControllerCount > 0 && MSDK.Instance.GetController(0).GetButtonUp("Home"))
            {
                TryOpenMergeStartURL();
            }

            // The native pump runs after this frame's touch and button handling.
            MergeCom.Update();
        }

        void FixedUpdate()
        {
        }

	    /// <summary>
	    /// Pixels taken off the left half, so a touch within 5 pixels left of centre counts as
	    /// right. On a 1080-pixel-wide screen, x below 535 is left.
	    /// </summary>
	    float leftrightInputBuffer = 5f;
        void ProcessTouch()
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    Vector2 hitPoint = touch.position;
                    float middleScreen = Screen.width / 2f;

                    // Compares the touch's x against half the screen width, with a 5-pixel buffer
                    // favouring the right side.
                    if (hitPoint.x < middleScreen - leftrightInputBuffer)
                    {
                        TouchLeftBegin();
                    }
                    else
                    {
                        TouchRightBegin();
                    }
                }
            }
        }

        void TouchLeftBegin()
        {
            if (TriggerLeftTouchDown != null)
            {
                TriggerLeftTouchDown();
            }
        }

        void TouchRightBegin()
        {
            if (TriggerRightTouchDown != null)
            {
                TriggerRightTouchDown();
            }
        }

        void OnApplicationQuit()
        {
            MergeCom.OnApplicationQuit();
        }

        void TryOpenMergeStartURL()
        {
            try
            {
                // The current app's URI is appended as the originatingapp parameter; any exception
                // from opening the link is swallowed, so a missing handler does nothing.
                Application.OpenURL("syvonocommergestart" + "://home?universalmenu=true&vrmode=true" + "&originatingapp=" + CurrentAppURI);
            }
            catch (Exception) { }
        }

        public void SetUserBaseHeading(float yaw)
        {
            UserBaseHeading = yaw;
            // Saved as text formatted with the current culture, under the key userbaseheading.
            PlayerPrefs.SetString("userbaseheading", yaw.ToString());
        }
    }
}
