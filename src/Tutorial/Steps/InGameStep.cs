/*
 * Base for tutorial steps that run inside a match rather than on a menu, so the base constructor
 * gets a null menu type. The context counts as reached only while a tutorial round is in progress.
 * Forcing it hosts a private two-player tutorial match.
 */
using Derby.Gameplay.GameModes.Tutorial;
using AlvoLor.Core;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.Tutorial.Steps
{
    public abstract class InGameStep : TutorialStep
    {
        /// <inheritdoc />
        protected InGameStep(string id) : base(id, null) { }

        /// <inheritdoc />
        public override bool EvaluateContext()
        {
            var gameState = TutorialGameState.Instance;

            // False both when no tutorial game state exists yet and when one exists but no round
            // is running.
            return gameState != null && gameState.IsRoundInProgress;
        }

        /// <inheritdoc />
        public override void ForceContext()
        {
            // An active server means a match is already hosted here, so no new host is started.
            if (NetworkServer.active)
            {
                // Do nothing.
                return;
            }

            // Start a private tutorial LAN match.
            var serverSettings = new ServerSettings
            {
                GameMode = GameTypeManager.GetGameMode<TutorialGameMode>(),
                IsPrivate = true,
                MaxPlayers = 2,
                Name = "Tutorial",
                Scene = "ParkingLot1-Day"
            };

            NetplayManager.StartHost(serverSettings);
        }
    }
}
