/*
 * Finds SceneInfo assets by scene file name and names the main-menu scene. The static GetSceneInfo
 * loads every SceneInfo under the Resources folder "Scenes" on its first call and keeps that array
 * in a static field that the shown code never refreshes. MainMenuScene uses that lookup and, when
 * no asset matches, makes a bare SceneInfo in memory.
 */
using AlvoLor.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlvoLor.World
{
    /// <summary>
    /// Knows the scenes: SceneInfo assets from Resources "Scenes" and the active scene.
    /// </summary>
    public class SceneManager : Manager<SceneManager>
    {
        private const string SceneInfoPath = "Scenes";

        [SerializeField]
        private SceneInfo mainMenuScene;

        private static SceneInfo[] sceneInfos;

        public static Scene ActiveScene
        {
            get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene(); }
        }

        /// <summary>
        /// The main-menu (lobby) scene; by default the SceneInfo with file name "MainMenu".
        /// </summary>
        public SceneInfo MainMenuScene
        {
            get
            {
                // An assigned asset with an empty file name counts as unset, so the fallback
                // replaces it.
                if (mainMenuScene == null || string.IsNullOrEmpty(mainMenuScene.FileName))
                {
                    // The in-memory SceneInfo has "MainMenu" as both file name and display name
                    // and no image.
                    mainMenuScene = GetSceneInfo("MainMenu") ?? CreateSceneInfo("MainMenu");
                }
                return mainMenuScene;
            }
        }

        public static SceneInfo GetSceneInfo(string fileName)
        {
            if (sceneInfos == null)
            {
                sceneInfos = Resources.LoadAll<SceneInfo>(SceneInfoPath);
            }
            // The first asset whose FileName equals the name exactly, case included, wins.
            foreach (var info in sceneInfos)
            {
                if (info.FileName == fileName)
                {
                    return info;
                }
            }
            // No match gives null, so callers must check.
            return null;
        }

        private static SceneInfo CreateSceneInfo(string fileName)
        {
            var info = ScriptableObject.CreateInstance<SceneInfo>();
            info.FileName = info.DisplayName = fileName;
            return info;
        }
    }
}
