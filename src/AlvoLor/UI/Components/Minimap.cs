/*
 * Keeps one UI Image for each player whose controller has a pawn, placed on the map from the
 * pawn's world position. Start fills the dictionary from GameState's players and subscribes to its
 * pawn-changed event, which replaces or removes a player's indicator; OnDestroy unsubscribes. Each
 * frame, Update divides each target's world position by WorldSize and scales x and z by the map
 * rect's width and height.
 */
using System.Collections.Generic;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.World.Actors.Pawns;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Components
{
    /// <summary>
    /// A top-down map with one indicator per player pawn.
    /// </summary>
    public class Minimap : MonoBehaviour
    {
        public class Indicator
        {
            public Image Image;
            public Transform Target;
        }

        public Sprite PlayerSprite;
        public float WorldSize = 200f;

        /// <summary>
        /// Keyed by player, so each player has at most one indicator.
        /// </summary>
        private readonly Dictionary<PlayerState, Indicator> indicators = new Dictionary<PlayerState, Indicator>();

        public RectTransform RectTransform
        {
            // Looked up with GetComponent on every access.
            get { return GetComponent<RectTransform>(); }
        }

        protected virtual void Start()
        {
            var gameState = GameState.Instance;
            // Without a game state there is no subscription, and the map stays empty.
            if (gameState == null)
                return;
            gameState.OnPlayerPawnChangedEvent += OnPlayerPawnChanged;
            // Players without a pawn yet get their indicator later through the pawn-changed event.
            foreach (var player in gameState.Players)
                if (player.Controller != null && player.Controller.Pawn != null)
                    indicators[player] = CreatePlayerIndicator(player);
        }

        protected virtual void OnDestroy()
        {
            if (GameState.Instance != null)
                GameState.Instance.OnPlayerPawnChangedEvent -= OnPlayerPawnChanged;
        }

        public Indicator CreateIndicator(Transform target, Sprite sprite, Color color)
        {
            var go = new GameObject("Indicator");
            // worldPositionStays false makes the indicator take its local layout under the map.
            go.AddComponent<RectTransform>().SetParent(transform, false);
            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            return new Indicator { Image = image, Target = target };
        }

        public Indicator GetIndicator(PlayerState player)
        {
            Indicator indicator;
            return indicators.TryGetValue(player, out indicator) ? indicator : null;
        }

        protected virtual Indicator CreatePlayerIndicator(PlayerState player)
        {
            // Needs a non-null pawn; both callers check for one first.
            return CreateIndicator(player.Controller.Pawn.Transform, PlayerSprite, Color.white);
        }

        /// <summary>
        /// Replaces the player's indicator with one that follows the new pawn.
        /// </summary>
        protected virtual void OnPlayerPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
        {
            Indicator old = GetIndicator(player);
            // The old image is destroyed and its entry removed. A null new pawn leaves the player
            // with no indicator.
            if (old != null)
                Destroy(old.Image.gameObject);
            indicators.Remove(player);
            if (newPawn != null)
                indicators[player] = CreatePlayerIndicator(player);
        }

        protected virtual void Update()
        {
            foreach (var indicator in indicators.Values)
            {
                // When the target is destroyed, its indicator stays at its last position.
                if (indicator.Target == null)
                    continue;
                // Example: WorldSize 200, a pawn at (50, 0, −100) and a 400×300 rect give p =
                // (0.25, 0, −0.5) and an anchored position of (100, −150); height is ignored.
                Vector3 p = indicator.Target.position / WorldSize;
                Rect r = RectTransform.rect;
                indicator.Image.rectTransform.anchoredPosition = new Vector2(p.x * r.width, p.z * r.height);
            }
        }
    }
}
