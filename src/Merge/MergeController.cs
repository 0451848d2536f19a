using UnityEngine;

namespace Merge
{
    /// <summary>
    /// One controller, read through MergeCom by its index. Index -1 is the placeholder used when no
    /// controller is connected; it reads as idle.
    /// </summary>
    public class MergeController
    {
        public readonly int index;

        public MergeController(int index)
        {
            this.index = index;
        }

        public bool calibrated
        {
            get { return MergeCom.IsCalibrated(index); }
        }

        public bool GetButtonDown(string button)
        {
            return MergeCom.GetButtonDown(index, button);
        }

        public bool GetButtonUp(string button)
        {
            return MergeCom.GetButtonUp(index, button);
        }

        /// <summary>
        /// Turns the object to the controller's orientation, taken relative to the target.
        /// </summary>
        public void MatchControllerOrientation(GameObject controllerObject, Transform target)
        {
            controllerObject.transform.rotation = target.rotation * MergeCom.GetOrientation(index);
        }
    }
}
