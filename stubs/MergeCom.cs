// Stand-in for MergeCom, the VR controller's native bridge. The connected controllers, their held
// buttons, calibration and orientation are stand-in device state that the host sets; Update polls
// them into one frame's button presses and releases, as the bridge does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Merge
{
    public static class MergeCom
    {
        public class Controller
        {
            public bool calibrated;
            public Quaternion orientation = Quaternion.identity;
            public readonly HashSet<string> held = new HashSet<string>();
            internal HashSet<string> down = new HashSet<string>(), up = new HashSet<string>(), wasHeld = new HashSet<string>();
        }

        // The connected controllers.
        public static readonly List<Controller> controllers = new List<Controller>();

        public static bool initialized { get; private set; }
        public static bool controllerInitPerformed { get; private set; }
        public static bool applicationQuit { get; private set; }

        public static void Init() { initialized = true; }
        public static void PerformSyvoNoControllerInit() { controllerInitPerformed = true; }
        public static bool IsControllerConnected() { return controllers.Count > 0; }
        public static int QueryNumControllersConnected() { return controllers.Count; }
        public static void OnApplicationQuit() { applicationQuit = true; }

        public static void Update()
        {
            foreach (var c in controllers)
            {
                c.down = new HashSet<string>(c.held.Except(c.wasHeld));
                c.up = new HashSet<string>(c.wasHeld.Except(c.held));
                c.wasHeld = new HashSet<string>(c.held);
            }
        }

        static Controller Get(int index) { return index >= 0 && index < controllers.Count ? controllers[index] : null; }

        public static bool IsCalibrated(int index) { return Get(index) != null && Get(index).calibrated; }
        public static bool GetButtonDown(int index, string button) { return Get(index) != null && Get(index).down.Contains(button); }
        public static bool GetButtonUp(int index, string button) { return Get(index) != null && Get(index).up.Contains(button); }
        public static Quaternion GetOrientation(int index) { return Get(index) != null ? Get(index).orientation : Quaternion.identity; }

        internal static void Reset()
        {
            controllers.Clear();
            initialized = controllerInitPerformed = applicationQuit = false;
        }
    }
}
