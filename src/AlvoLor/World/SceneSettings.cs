using UnityEngine;

namespace AlvoLor.World
{
    /// <summary>
    /// Per-scene gameplay settings: the spawn points of the level.
    /// </summary>
    public class SceneSettings : MonoBehaviour
    {
        public static SceneSettings Instance { get; private set; }

        public Transform[] SpawnPoints = new Transform[0];

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
