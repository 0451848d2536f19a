using UnityEngine;

namespace Merge
{
    /// <summary>
    /// Covers the view in black until FadeIn, which fades it in over fadeTime seconds.
    /// </summary>
    public class MergeFade : MonoBehaviour
    {
        public float fadeTime = 1f;

        private bool fadingIn;

        public float alpha { get; private set; } = 1f;

        public void FadeIn()
        {
            fadingIn = true;
        }

        private void Update()
        {
            if (fadingIn)
            {
                alpha = Mathf.Clamp01(alpha - Time.deltaTime / fadeTime);
                fadingIn = alpha > 0;
            }
        }
    }
}
