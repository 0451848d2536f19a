/*
 * FadeOut arms a timer that Update advances each frame, lowering alpha from 1 to 0 and then
 * deactivating the object, whose OnEnable restores alpha to 1.
 */
using UnityEngine;

namespace DALVERO.Core.UI
{
    /// <summary>
    /// Fades its object out over a duration, then deactivates it. Showing the object again ends any
    /// fade.
    /// </summary>
    public class Fader : MonoBehaviour
    {
        private float duration;
        private float elapsed;

        public float alpha { get; private set; }
        public bool Fading { get; private set; }

        /// <summary>
        /// Only an active object runs Update, and enabling it clears Fading, so FadeOut on an
        /// inactive object has no effect.
        /// </summary>
        public void FadeOut(float duration)
        {
            this.duration = duration;
            elapsed = 0;
            Fading = true;
        }

        private void OnEnable()
        {
            alpha = 1;
            Fading = false;
        }

        private void Update()
        {
            if (!Fading)
            {
                return;
            }

            elapsed += Time.deltaTime;
            // For duration 2, elapsed 0.5 gives alpha 0.75; a duration of zero or less gives 0
            // without dividing.
            alpha = duration > 0 ? Mathf.Clamp01(1 - elapsed / duration) : 0;
            // A duration of zero or less hides the object on the first Update.
            if (elapsed >= duration)
            {
                Fading = false;
                gameObject.SetActive(false);
            }
        }
    }
}
