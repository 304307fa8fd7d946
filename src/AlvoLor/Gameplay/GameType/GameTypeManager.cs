using System.Collections.Generic;
using UnityEngine;

namespace AlvoLor.Gameplay.GameType
{
    /// <summary>
    /// The registered game-mode prefabs: every GameMode prefab under Resources/GameModes.
    /// </summary>
    public static class GameTypeManager
    {
        public const string ResourcesPath = "GameModes";

        private static List<GameMode> gameModes;

        /// <summary>
        /// The prefab of this name (a client finds the server's game mode by it).
        /// </summary>
        public static GameMode GetGameMode(string name)
        {
            return GetGameMode<GameMode>() != null ? gameModes.Find(g => g.name == name) : null;
        }

        public static T GetGameMode<T>() where T : GameMode
        {
            if (gameModes == null)
            {
                gameModes = new List<GameMode>(Resources.LoadAll<GameMode>(ResourcesPath));
            }
            T derived = null;
            for (int i = 0; i < gameModes.Count; i++)
            {
                if (gameModes[i].GetType() == typeof(T))
                {
                    return (T)gameModes[i];
                }
                if (derived == null)
                {
                    derived = gameModes[i] as T;
                }
            }
            return derived;
        }
    }
}
