using UnityEngine;

namespace AlvoLor.Core
{
    /// <summary>
    /// Singleton MonoBehaviour kept per generic argument; a subclass registers under its base's
    /// key.
    /// </summary>
    public abstract class Manager<T> : MonoBehaviour where T : Manager<T>
    {
        private static T instance;

        public static T Instance
        {
            get { return instance; }
        }

        protected void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }

            instance = (T) this;
            if (IsPersistentManager())
                DontDestroyOnLoad(transform.root.gameObject);

            AwakeManager();
        }

        protected void Start()
        {
            if (instance == this)
                StartManager();
        }

        protected void OnApplicationQuit()
        {
            AlvoLorCore.IsShuttingDown = true;
        }

        protected virtual void AwakeManager()
        {
        }

        protected virtual void StartManager()
        {
        }

        public virtual bool IsPersistentManager()
        {
            return true;
        }

        /// <summary>
        /// Instance stays set: a destroyed manager equals null, and ChallengeManager reads it
        /// after base.OnDestroy.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }
    }
}
