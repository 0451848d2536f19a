using System;
using UnityEngine;

namespace DALVERO.Core
{
    /// <summary>
    /// Raises OnButtonDown when the device's back key is pressed. The instance is made on first use
    /// and lives through scene loads.
    /// </summary>
    public class AndroidBackButton : MonoBehaviour
    {
        private static AndroidBackButton _instance;

        public event Action OnButtonDown;

        public static AndroidBackButton instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("AndroidBackButton");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AndroidBackButton>();
                }

                return _instance;
            }
        }

        public void ClearAll()
        {
            OnButtonDown = null;
        }

        private void Update()
        {
            // Android reports its back key as escape.
            if (Input.GetKeyDown("escape") && OnButtonDown != null)
            {
                OnButtonDown();
            }
        }
    }
}
