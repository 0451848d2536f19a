using UnityEngine;

namespace Merge
{
    /// <summary>
    /// Instance is the scene's T, or one made on first use when the subclass's constructor sets
    /// singletonAutoCreateInstance; singletonPersistInstance keeps it through scene loads.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        protected bool singletonAutoCreateInstance;
        protected bool singletonEnforceSingleInstance;
        protected bool singletonPersistInstance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }

                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    if (!instance.singletonAutoCreateInstance)
                    {
                        Destroy(go);
                        instance = null;
                    }
                    else if (instance.singletonPersistInstance)
                    {
                        DontDestroyOnLoad(go);
                    }
                }

                return instance;
            }
        }

        // The subclass declares Awake, Start and Update, so a second instance is turned away here.
        void OnEnable()
        {
            if (singletonEnforceSingleInstance && instance != null && instance != this)
            {
                Destroy(this);
            }
        }
    }
}
