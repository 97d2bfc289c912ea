using UnityEngine;
using System;

namespace Evvezo.ACM
{
    /// <summary>
    /// Generic Singleton class for MonoBehaviour
    /// </summary>
    /// <typeparam name="T">Type of the MonoBehaviour</typeparam>
    public class SingletonAcm<T> : MonoBehaviour where T : MonoBehaviour
    {
        static bool m_ShuttingDown = false;
        static object m_Lock = new object();
        static T m_Instance;

        /// <summary>
        /// Provides access to the singleton instance of this class. If the instance does 
        /// not yet exist, it creates one.
        /// </summary>
        /// <value>The instance.</value>
        public static T Instance
        {
            get
            {
                if (m_ShuttingDown)
                {
                    Debug.LogWarning("[Singleton] Instance '" + typeof(T) + "' already destroyed. Returning null.");
                    return default(T);
                }
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = (T)FindObjectOfType(typeof(T));
                        if (m_Instance == null)
                        {
                            var singleton = new GameObject();
                            m_Instance = singleton.AddComponent<T>();
                            singleton.name = typeof(T).ToString() + " (Singleton)";
                            DontDestroyOnLoad(singleton);
                        }
                    }
                    return m_Instance;
                }
            }
        }

        void OnApplicationQuit()
        {
            m_ShuttingDown = true;
        }

        void OnDestroy()
        {
            m_ShuttingDown = true;
        }
    }
}
