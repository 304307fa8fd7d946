using System;
using AlvoLor.Audio;
using AlvoLor.Core;
using Derby.Garage;
using Derby.Graphics;
using Derby.Input;
using Derby.Networking;
using Derby.Progression;
using Derby.Progression.Challenges;
using Derby.Tutorial;
using Derby.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Derby.App
{
    /// <summary>
    /// The start, as the boot scene does it: creates the persistent managers in the order their
    /// callers need, builds each scene's objects when it loads, then loads the main menu.
    /// </summary>
    public static class Boot
    {
        public const string MainMenuScene = "MainMenu";

        /// <summary>
        /// Persistent managers in start-up order: cars and challenges before the profile, the
        /// profile before input.
        /// </summary>
        private static readonly Type[] Managers =
        {
            typeof(DerbyGraphicsManager), typeof(AudioManager), typeof(DerbyUiManager), typeof(DerbyMenuManager),
            typeof(DerbyHudManager), typeof(AlvoLor.World.SceneManager), typeof(DerbyNetplayManager),
            typeof(DerbyAdManager), typeof(CarManager), typeof(ChallengeManager), typeof(DerbyPlayerProfileManager),
            typeof(DerbyInputManager), typeof(TutorialManager)
        };

        public static void Start()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            foreach (var type in Managers)
                CreateManager(type);

            SceneManager.LoadScene(MainMenuScene);
        }

        /// <summary>
        /// Scenes are not files: a scene's objects are the prefab
        /// Resources/SceneObjects/&lt;scene name&gt;.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var prefab = Resources.Load<GameObject>("SceneObjects/" + scene.name);
            if (prefab != null)
                Object.Instantiate(prefab).name = scene.name;
        }

        /// <summary>
        /// A manager comes from its prefab under Resources/Managers when it has inspector values,
        /// else it is added bare.
        /// </summary>
        private static void CreateManager(Type type)
        {
            var prefab = Resources.Load<GameObject>("Managers/" + type.Name);
            if (prefab != null)
                Object.Instantiate(prefab).name = type.Name;
            else
                new GameObject(type.Name).AddComponent(type);
        }
    }
}
