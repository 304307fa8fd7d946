/*
 * Pools built from a prefab loaded through ResourcesManager. Each GameObjectPool instantiates new
 * copies until it holds size of them, then hands them out again in round-robin order, recreating
 * any whose component was destroyed. Every object handed out is deactivated and reactivated, and a
 * ParticleSystem component is played again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoLor.Tools.Pooling
{
    public class PoolingManager
    {
        /// <summary>
        /// Created once when the class is initialized and shared by every caller.
        /// </summary>
        private static readonly PoolingManager instance = new PoolingManager();

        public static PoolingManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Creates a pool of up to <paramref name="size"/> copies of the prefab at the Resources
        /// path.
        /// </summary>
        public GameObjectPool CreatePool<T>(string path, int size, bool persistent) where T : Component
        {
            var prefab = ResourcesManager.Load<T>(path);
            // A missing prefab still yields a pool; Create then makes empty GameObjects.
            if (prefab == null)
                Debug.LogWarningFormat("Pool prefab \"{0}\" not found.", path);
            return new GameObjectPool(prefab, size, persistent);
        }
    }

    public class PooledObject
    {
        public PooledObject(Component component)
        {
            Component = component;
        }

        public Component Component { get; private set; }
        public GameObject GameObject { get { return Component.gameObject; } }
        public Transform Transform { get { return Component.transform; } }
    }

    /// <summary>
    /// A ring of reusable instances; GetNext restarts the oldest one (or makes a new one while
    /// below size).
    /// </summary>
    public class GameObjectPool
    {
        private readonly Component prefab;
        private readonly int size;
        private readonly bool persistent;
        private readonly List<PooledObject> items = new List<PooledObject>();
        private int next;

        public GameObjectPool(Component prefab, int size, bool persistent)
        {
            this.prefab = prefab;
            // Clamped so 0 or a negative size gives a one-item pool.
            this.size = Mathf.Max(1, size);
            this.persistent = persistent;
        }

        public PooledObject GetNext()
        {
            PooledObject item;
            if (items.Count < size)
            {
                item = Create();
                items.Add(item);
            }
            else
            {
                // Example with size 3: the first three calls create items. Calls four, five and
                // six return items 0, 1 and 2, then the cycle restarts.
                next %= items.Count;
                item = items[next];
                // Unity reports destroyed objects as null, for example non-persistent items after
                // a scene change, so a fresh copy takes the slot.
                if (item.Component == null)
                    items[next] = item = Create();
                next++;
            }

            var go = item.GameObject;
            // Toggling off then on reruns OnDisable and OnEnable even if the object was already
            // active.
            go.SetActive(false);
            go.SetActive(true);
            var particles = item.Component as ParticleSystem;
            if (particles != null)
                particles.Play(true);
            return item;
        }

        private PooledObject Create()
        {
            var component = prefab != null ? Object.Instantiate(prefab) : new GameObject("PooledObject").transform;
            if (persistent)
                Object.DontDestroyOnLoad(component.gameObject);
            return new PooledObject(component);
        }
    }
}
