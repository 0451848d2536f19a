using UnityEngine;
using System.Collections;

namespace Merge
{
    public class MergeCameraController : MonoBehaviour
    {
        public bool fadeInWhenInitialized = true;

        // Gyro stuff
        bool gyroEnabled;
        bool compassEnabled;
        bool compassInitialized;
        Quaternion baseIdentity = Quaternion.Euler(90, 0, 0);
        public static Quaternion cameraBase;
        Quaternion referenceRotation;
        Quaternion calibration;

        Quaternion initialRotation = Quaternion.identity;

        public static float initialYaw = -1f;

        public static float offsetFromInitial = -1f;
        static float defaultYaw = -1f;
        static bool rotationSet = false;

        public delegate void CameraDelegate();
        public event CameraDelegate Event_CameraInitialized;

        void Awake()
        {
            oldMode = LevelLogic.instance.mode;

            MergeScreenManager.Initialize();

            SetInitialRotation();

            compassInitialized = false;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.targetFrameRate = 300;
            
            if (fadeInWhenInitialized) {
                MergeFade fader = this.gameObject.GetComponent<MergeFade>();
                if (fader == null) {
                    fader = this.gameObject.AddComponent<MergeFade>();
                }
            }

            // Attach sensors
            if (SystemInfo.supportsLocationService)
            {
                compassEnabled = true;
                StartCoroutine(InitializeCompass());
            }
            else
            {
                compassEnabled = false;
            }

            if (SystemInfo.supportsGyroscope)
            {
                Input.gyro.enabled = true;

                if (compassEnabled)
                {
                    Input.compass.enabled = true;
                }

                AttachGyro();

            }
            else
            {
                gyroEnabled = false;
            }

            if (!compassEnabled)
            {
                OnCameraInitialized();
            }

        }

        // Set the default rotation such that forward is the same no matter which orientation we start in
        void SetInitialRotation()
        {
            if (!rotationSet)
            {
                initialRotation = this.transform.localRotation;

                Vector3 rotation = initialRotation.eulerAngles;
                initialYaw = rotation.y;

                rotationSet = true;
            }
            else
            {
                initialYaw = this.transform.localRotation.eulerAngles.y;

                // Set base camera rotation to forward
                Vector3 localRotation = this.transform.localEulerAngles;
                localRotation.y = offsetFromInitial;
                this.transform.localEulerAngles = localRotation;
                initialRotation = Quaternion.Euler(0, initialYaw - offsetFromInitial, 0);
            }
        }

        void OnCameraInitialized()
        {
            if (defaultYaw == -1 && compassEnabled)
            {
                defaultYaw = Input.compass.magneticHeading;
            }
            else if (!compassEnabled)
            {
                defaultYaw = 0;
            }

            ResetForwardDirection();

            if (fadeInWhenInitialized) {
                MergeFade fader = this.gameObject.GetComponent<MergeFade>();
                if (fader != null) {
                    fader.FadeIn();
                }
            }

            if (Event_CameraInitialized != null)
            {
                Event_CameraInitialized();
            }
        }

        DeviceOrientation currentOrientation;

        IEnumerator InitializeCompass()
        {
            compassInitialized = false;
            float dir = Input.compass.magneticHeading;
            int numIters = 0;
            while (dir == 0)
            {
                if (numIters > 100)
                {
                    // compass failed to calibrate
                    compassEnabled = false;
                    OnCameraInitialized();
                    yield break;
                }
                yield return new WaitForSeconds(.05f);
                dir = Input.compass.magneticHeading;
                numIters++;
            }
            compassInitialized = true;
            OnCameraInitialized();
        }

        int NormalizeAngle(int angle, int start = 0, int end = 359)
        {
            int width = end - start;
            int offsetValue = angle - start;   // value relative to 0

            return (offsetValue - (offsetValue / width) * width) + start;
        }

        CameraController.Mode oldMode;

        void LateUpdate()
        {
        }

        void Update()
        {
            if ((LevelLogic.instance.mode != oldMode)  && (LevelLogic.instance.mode == CameraController.Mode.VR))
            {
                ResetForwardDirection();
                Input.gyro.enabled = true;
            }
            oldMode = LevelLogic.instance.mode;


            if (gyroEnabled)
            {
                // For android
                this.transform.localRotation = cameraBase * GetGyroTracking();
            }
        }

        void OnGUI()
        {
        }

        // Make this forward-facing
        public void ResetForwardDirection()
        {
            DetachGyro();

            this.transform.rotation = initialRotation;

            AttachGyro();
        }

        public void RotateCamera(Vector3 rotationAmount)
        {
            DetachGyro();

            transform.Rotate(rotationAmount);

            AttachGyro();
        }

        // For easy viewing in the Unity editor without having to wear the headset
        private void EditorMouseLook()
        {
            float x = Input.GetAxis("Mouse Y");
            float y = Input.GetAxis("Mouse X");

            transform.Rotate(-x, y, 0);

            Vector3 result = transform.rotation.eulerAngles;
            // Disable tilting
            transform.rotation = Quaternion.Euler(result.x, result.y, 0);
        }

        private void AttachGyro()
        {
            gyroEnabled = SystemInfo.supportsGyroscope;
            UpdateCalibration();
        }

        private void DetachGyro()
        {
            gyroEnabled = false;
        }

        public float Norm(Quaternion working)
        {
            return Mathf.Sqrt(working.w * working.w + working.x * working.x + working.y * working.y + working.z * working.z);
        }

        public Quaternion Normalize(Quaternion working)
        {
            float theNorm = Norm(working);
            return new Quaternion(working.x / theNorm, working.y / theNorm, working.z / theNorm, working.w / theNorm);
        }

        public Quaternion GetGyroTracking()
        {
            return AndroidGyroTracking();
        }

        Quaternion AndroidGyroTracking()
        {
            Quaternion newQ = new Quaternion();
#if UNITY_ANDROID
            using (AndroidJavaClass mergeComJavaClass = new AndroidJavaClass("com.jalbevik.SyvoNo.SyvoNoBridge"))
            {
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    float[] sensorValuesFloatArray = mergeComJavaClass.CallStatic<float[]>("syvoNoGetOrientation", new object[] { currentActivity });
                    currentActivity.Dispose();
                    float x = sensorValuesFloatArray[0];
                    float y = sensorValuesFloatArray[1];
                    float z = sensorValuesFloatArray[2];
                    float w = sensorValuesFloatArray[3];
                    newQ = new Quaternion(x, y, z, w);
                }
            }
#endif
            return newQ;
        }

        private static Quaternion ConvertRotation(Quaternion q)
        {
            return new Quaternion(q.x, q.y, -q.z, -q.w); // flip z and w
        }

        private void UpdateCalibration()
        {
            var fwd = GetGyroTracking() * -Vector3.forward;
            fwd.z = 0;
            if (fwd == Vector3.zero)
            {
                calibration = Quaternion.identity;
            }
            else
            {
                calibration = Quaternion.FromToRotation(Quaternion.identity * Vector3.up, fwd);
            }

            // Update the camera base rotation too
            var fwd2 = this.transform.forward;
            fwd2.y = 0;
            if (fwd2 == Vector3.zero)
            {
                cameraBase = Quaternion.identity;
            }
            else
            {
                cameraBase = Quaternion.FromToRotation(Vector3.forward, fwd2);
            }

            referenceRotation = Quaternion.Inverse(baseIdentity) * Quaternion.Inverse(calibration);
        }

        void OnApplicationPause(bool b)
        {
            if (Application.isEditor)
            {
                return;
            }
            if (LevelLogic.instance.mode == CameraController.Mode.VR)
            {
                ResetForwardDirection();
                Input.gyro.enabled = true;
            }
        }
    }
}
