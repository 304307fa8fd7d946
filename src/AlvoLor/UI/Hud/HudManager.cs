using AlvoLor.Core;
using AlvoLor.UI.Hud.Parts;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlvoLor.UI.Hud
{
    /// <summary>
    /// Holds the scene's HUD root, made on each scene load. A HUD part is found under it or loaded
    /// from Resources at "Hud/&lt;TypeName&gt;" the first time it is asked for.
    /// </summary>
    public class HudManager : Manager<HudManager>
    {
        private static bool isHudEnabled = true;

        public Transform HudTransform { get; private set; }

        public static bool IsHudEnabled
        {
            get { return isHudEnabled; }
            set
            {
                isHudEnabled = value;
                var hud = Instance != null ? Instance.HudTransform : null;
                if (hud != null)
                    hud.gameObject.SetActive(value);
            }
        }

        protected override void AwakeManager()
        {
            base.AwakeManager();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            OnSceneChanged();
        }

        /// <summary>
        /// Creates the HUD root of the newly loaded scene.
        /// </summary>
        public virtual void OnSceneChanged()
        {
            var root = new GameObject("Hud");
            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            HudTransform = root.transform;
            root.SetActive(isHudEnabled);
        }

        public static T GetHudPart<T>() where T : HudPart
        {
            var m = Instance;
            if (m.HudTransform == null)
                m.OnSceneChanged();
            T part = m.HudTransform.GetComponentInChildren<T>(true);
            if (part == null)
            {
                var prefab = Resources.Load<GameObject>("Hud/" + typeof(T).Name);
                if (prefab == null)
                    return null;
                part = Instantiate(prefab, m.HudTransform).GetComponent<T>();
            }
            return part;
        }
    }
}
