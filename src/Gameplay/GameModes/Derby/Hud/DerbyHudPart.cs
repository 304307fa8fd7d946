/*
 * Keeps a vehicle-combat HUD in sync with game state. Each frame Update polls DerbyGameState,
 * DestructionGameState, DeathmatchGameState, NetplayManager.Time and the client ping, and rewrites
 * text only when a cached previous value changes. Health and nitro are pushed in as targets and
 * eased toward every frame. Notifications, hit ratings and the respawn button are triggered by
 * outside calls and animated with UiEffects coroutines, and a running coroutine on a GameObject is
 * stopped before a new one starts. Awake wires buttons, touch input and the static level-up event,
 * and OnDestroy must remove that subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Derby.UI;
using Derby.UI.Components;
using Derby.App;
using AlvoLor.Core;
using AlvoLor.Core.Commands;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Hud.Parts;
using Derby.UI.Menus;
using Derby.Input;
using Derby.Gameplay.GameModes.Deathmatch;
using AlvoLor.Input.Trackers;
using Derby.Progression;
using AlvoLor.Input;
using Derby.Gameplay.GameModes.Destruction;
using AlvoLor.Utility;
using Derby.Progression.Challenges;
using Derby.Gameplay.GameModes.Derby.Hud.Components;

namespace Derby.Gameplay.GameModes.Derby.Hud
{
    /// <summary>
    /// Heads up display for Destruction Derby. Displays information such as player
    /// rankings, player hit ratings, wrecked notifications and more.
    /// </summary>
    public class DerbyHudPart : HudPart
    {
        /// <summary>
        /// Seconds of unscaled time between ping samples, so the connection colour changes at most
        /// once per second even while the game is paused or slowed.
        /// </summary>
        private const float ConnectionStatusUpdateInterval = 1f;

        // Player ranking
        public Text RankingPositionText;

        // Contact timer
        public Text ContactTimerText;

        // Time left UI
        public Text TimeLeftText;

        // Notification text
        public Text NotificationText;
        /// <summary>
        /// Added to NotificationText in Awake. Its alpha fades notifications, and its GameObject
        /// owns the notification coroutine that ShowNotification stops and restarts.
        /// </summary>
        protected CanvasGroup NotificationCanvasGroup;

        // The contact bar displaying the player's current contact timer amount.
        public Image ContactTimerBar;

        // A bar displaying the connection status to the server.
        public Image ConnectionStatusImage;

        // Buttons
        public Button PauseButton;
        /// <summary>
        /// Hidden in Awake and again after a spawn request. It is shown with a fade only through
        /// SetRespawnButtonEnabled.
        /// </summary>
        public Button RespawnButton;
        public RectTransform SteerButtonsRoot;

        // Challenge completion ribbon that appears when
        // completing a challenge
        public ChallengeCompletionNotificationDisplay ChallengeCompletionNotification;

        /// <summary>
        /// Hidden in Awake. While it is showing or pending, challenge ribbons are dropped, and
        /// showing it hides any visible ribbon.
        /// </summary>
        public LeveledUpNotificationDisplay LeveledUpNotification;

        // Round time popout
        public RoundTimePopoutBox RoundTimePopoutBox;

        // HUD corners
        public RectTransform TopLeftBox;
        public RectTransform TopRightBox;

        // Minimap
        public DerbyMinimap Minimap;

        // Hit ratings
        public CanvasGroup HitRatingBox;
        public Text HitRatingText;
        /// <summary>
        /// Stays inactive and serves only as a prototype. CreateHitRatingStars clones it under the
        /// same parent, and only the clones are toggled.
        /// </summary>
        public RectTransform HitRatingStarTemplate;

        // Countdown
        public Image CountdownImage;
        /// <summary>
        /// NetplayManager.Time at which the countdown reaches zero. UpdateCountdown subtracts the
        /// current time from it, so it marks the end of the countdown, not its start.
        /// </summary>
        private float countdownStartTime;
        /// <summary>
        /// Last whole-second value shown. A different value on the next frame triggers a pulse.
        /// </summary>
        private int prevCountdownSecond;

        /// <summary>
        /// Entry i is shown when i + 1 seconds remain. When more seconds remain than there are
        /// entries, no sprite is shown.
        /// </summary>
        public Sprite[] CountdownSprites;

        /// <summary>
        /// Shown while the ceiling of the remaining time is 0, which covers the second after the
        /// countdown hits zero, until UpdateCountdown disables the image at -1.
        /// </summary>
        public Sprite CountdownGoSprite;

        // Health bar
        public Text HealthText;
        public Image HealthBar;
        /// <summary>
        /// Written by SetPlayerHealth. Update eases HealthBar.fillAmount toward it rather than
        /// jumping.
        /// </summary>
        private float targetHealthBarFillAmount;
        /// <summary>
        /// Lerp factor per frame is deltaTime times this value. At 60 fps with speed 1, the bar
        /// closes about 1.7% of the remaining gap each frame.
        /// </summary>
        public float HealthBarLerpSpeed = 1.0f;

        // Steer key indicators
        public Button ForwardButton;
        public Button BackwardButton;
        public Button LeftButton;
        public Button RightButton;
        public Button NitroButton;

        // Nitro bar
        public Image NitroBarImage;
        /// <summary>
        /// Written by SetNitro and eased toward in Update at NitroLerpSpeed.
        /// </summary>
        private float targetNitroFillAmount;
        public float NitroLerpSpeed = 2.0f;

        /// <summary>
        /// Same per-frame lerp factor scheme as the health bar, applied to ContactTimerBar.
        /// </summary>
        public float ContacTimerLerpSpeed = 8.0f;

        public float TimeLeftWarnThreshold = 10.0f;

        public Color TimeLeftWarnColor = Color.red;

        // These store the previous values of data shown on the HUD.
        // Prevents unnecessary text updating by updating the text only when
        // these values change
        int previousContactTimerTimeLeft;
        /// <summary>
        /// Whole seconds last shown by UpdateTimeLeft. It starts at 0.
        /// </summary>
        int previousTimeLeft;

        /// <summary>
        /// Starting at the most negative float makes the first Update's difference large enough to
        /// sample ping immediately.
        /// </summary>
        private float lastConnectionStatusUpdate = -float.MaxValue;

        // Hit ratings
        private RectTransform[] hitRatingStars = new RectTransform[0];

        // Misc

        int prevLocalPlayerRanking;
        int prevTotalPlayers;
        /// <summary>
        /// Starts at -1 so that Awake's SetPlayerHealth(0, 0) is not treated as unchanged.
        /// </summary>
        private int previousHealth = -1;

        /// <summary>
        /// Static console command with the Developer flag. It reaches the live HUD through
        /// DerbyGameState in CmdTestChallengeRibbon.
        /// </summary>
        public static ConCommand CommandTestChallengeRibbon = new ConCommand("hud_testchallengecompletion", CmdTestChallengeRibbon, "", ConFlags.Developer);

        public static ConCommand CommandTestLeveledUp = new ConCommand("hud_testleveledup", CmdTestLeveledUp, "", ConFlags.Developer);

        /// <summary>
        /// {0} receives the receiver's name as rich text. Used only when the local player is
        /// neither receiver nor inflicter.
        /// </summary>
        public string WreckedTextFormat = "{0} is wrecked!";
        /// <summary>
        /// {0} receives the receiver's name as rich text when the receiver is not the local player.
        /// </summary>
        public string ContactTimerExpiredTextFormat = "{0}'s contact timer expired!";

        /// <summary>
        /// The countdown image's enabled flag doubles as the "countdown running" state that Update
        /// checks.
        /// </summary>
        public bool CountdownEnabled
        {
            get { return CountdownImage.enabled; }
            set { CountdownImage.enabled = value; }
        }

        /// <summary>
        /// Read every frame. A value of 0 or less means no round timer, and Update then skips
        /// UpdateTimeLeft.
        /// </summary>
        public float RoundEndTime
        {
            get { return DerbyGameState.Instance.RoundEndTime; }
        }

        protected override void Awake()
        {
            base.Awake();

            PauseButton.onClick.AddListener(OnPauseButtonClicked);
            RespawnButton.onClick.AddListener(OnRespawnButtonClicked);

            CountdownEnabled = false;
            // With previousHealth at -1, this sets the text to "0" and the fill target to 1,
            // through the zero-maxHealth branch.
            SetPlayerHealth(0, 0);

            RespawnButton.gameObject.SetActive(false);

            RankingPositionText.text = "-/-";

            LeveledUpNotification.Hide();

            // Round time popout box starts hidden
            RoundTimePopoutBox.gameObject.SetActive(false);

            // Hit rating display
            HitRatingBox.alpha = 0f;
            HitRatingStarTemplate.gameObject.SetActive(false);
            // Five stars are prebuilt. ShowHitRating rebuilds the set only when a rating needs
            // more.
            CreateHitRatingStars(5);

            NotificationCanvasGroup = NotificationText.TryAddComponent<CanvasGroup>();
            NotificationCanvasGroup.alpha = 0f;

            // Add UI elements as touch controls
            InputManager input = Manager<InputManager>.Instance;
            TouchInputProcessor touchInput = input.TouchInputProcessor;
            // Registers the HUD buttons with the touch processor so that pressing them acts as
            // steering and nitro input.
            touchInput.AddUiBehaviours(ForwardButton, BackwardButton, LeftButton, RightButton, NitroButton);

            // A static event holds a reference to this HUD until OnDestroy removes the handler.
            DerbyPlayerProfileManager.OnPlayerLeveledUp += ShowLeveledUpNotification;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Read on every enable, so a changed steer mode takes effect the next time the HUD is
            // enabled. Left and right buttons appear only in Default mode.
            var steerMode = DerbyInputManager.Instance.SteerInputMode;

            // Select which steer buttons should be visible
            LeftButton.gameObject.SetActive(steerMode == SteerInputMode.Default);
            RightButton.gameObject.SetActive(steerMode == SteerInputMode.Default);
        }

        protected virtual void OnDestroy()
        {
            DerbyPlayerProfileManager.OnPlayerLeveledUp -= ShowLeveledUpNotification;
        }

        protected override void Update()
        {
            base.Update();

            // Releasing Escape opens the pause menu only when MenuManager allows the back button
            // to close menus.
            var escapeReleased = UnityEngine.Input.GetKeyUp(KeyCode.Escape);

            if (escapeReleased && MenuManager.UseBackButtonToClose)
            {
                OnPauseButtonClicked();
            }

            if (CountdownEnabled)
            {
                UpdateCountdown();
            }

            if (RoundEndTime > 0)
            {
                UpdateTimeLeft();
            }

            UpdateRanking();

            UpdateConnectionStatus();

            // The 0.001 threshold stops easing once the bar is close. Because Lerp only approaches
            // its target, the bar can settle up to 0.001 away from it.
            if (Mathf.Abs(targetHealthBarFillAmount - HealthBar.fillAmount) > 0.001f)
            {
                HealthBar.fillAmount = Mathf.Lerp(HealthBar.fillAmount, targetHealthBarFillAmount, Time.deltaTime * HealthBarLerpSpeed);
            }

            if (Mathf.Abs(targetNitroFillAmount - NitroBarImage.fillAmount) > 0.001f)
            {
                NitroBarImage.fillAmount = Mathf.Lerp(NitroBarImage.fillAmount, targetNitroFillAmount, Time.deltaTime * NitroLerpSpeed);
            }

            // Null outside the destruction mode, in which case the contact timer UI is left as it
            // is.
            var gameState = DestructionGameState.Instance;
            if (gameState != null)
            {
                var contactTimer = gameState.ContactTimer;
                UpdateContactTimer(contactTimer);
            }
        }

        /// <summary>
        /// On a frame where the whole-second count changes, only the text is updated and the method
        /// returns, so bar fill and colour wait until the next frame.
        /// </summary>
        private void UpdateContactTimer(ContactTimer timer)
        {
            // Capped by the maximum truncated to an int. With a maximum of 7.5 and 7.3 remaining,
            // the ceiling is 8 but 7 is shown. With a maximum of 10 and 8.99 remaining, "9" is
            // shown.
            var remainingSeconds = Mathf.Min(Mathf.CeilToInt(timer.RemainingTime), (int)timer.MaxContactInterval);
            if (remainingSeconds != previousContactTimerTimeLeft)
            {
                ContactTimerText.text = string.Format("{0:0}", remainingSeconds);
                previousContactTimerTimeLeft = remainingSeconds;
                return;
            }

            // Remaining 5 of a maximum of 10 gives a target fill of 0.5.
            var barFillAmount = timer.RemainingTime / timer.MaxContactInterval;
            ContactTimerBar.fillAmount = Mathf.Lerp(ContactTimerBar.fillAmount, barFillAmount, Time.deltaTime * ContacTimerLerpSpeed);

            // Interpolate colors
            var yellow = Color.yellow;
            var red = Color.red;
            // Uses the eased fill, not the target, so the colour follows the visible bar: yellow
            // when full, red when empty. Alpha is always 1 because it is built from r, g and b
            // only.
            var t = 1.0f - ContactTimerBar.fillAmount;
            ContactTimerBar.color = new Color(
                Mathf.Lerp(yellow.r, red.r, t),
                Mathf.Lerp(yellow.g, red.g, t),
                Mathf.Lerp(yellow.b, red.b, t));
        }

        private void UpdateTimeLeft()
        {
            // Update time left UI
            var localNow = NetplayManager.Time;
            // Clamped so the display holds at 0:00 after the round end passes.
            var timeLeft = Mathf.Max(RoundEndTime - localNow, 0f);
            var timeLeftCeil = Mathf.CeilToInt(timeLeft);
            if (timeLeftCeil == previousTimeLeft)
            {
                return;
            }

            previousTimeLeft = timeLeftCeil;

            RoundTimePopoutBox.SetRoundTimeLeft(timeLeftCeil);

            // The float is truncated before the integer division. For 61.2 seconds this gives
            // minutes 1 and seconds ceil(1.2) = 2, which displays as "1:02".
            var minutes = (int)timeLeft / 60;
            var seconds = Mathf.CeilToInt(timeLeft % 60.0f);

            // The remainder can round up to 60. For 119.5 seconds, seconds is ceil(59.5) = 60,
            // which becomes 0 with minutes 2, displayed as "2:00" instead of "1:60".
            if (seconds == 60)
            {
                seconds = 0;
                minutes += 1;
            }

            TimeLeftText.text = string.Format("{0}:{1:00}", minutes, seconds);
        }

        private void UpdateRanking()
        {
            // Update our deathmatch ranking position
            var gameState = DeathmatchGameState.Instance;
            if (gameState == null)
            {
                return;
            }

            // Text and animation update only when the player count or the local ranking changes.
            if (prevTotalPlayers == gameState.Rankings.Count && prevLocalPlayerRanking == gameState.LocalPlayerRanking)
            {
                return;
            }

            prevTotalPlayers = gameState.Rankings.Count;
            prevLocalPlayerRanking = gameState.LocalPlayerRanking;

            RankingPositionText.text = string.Format("{0}/{1}", prevLocalPlayerRanking, prevTotalPlayers);

            // Scale up the ranking text when it updates
            var trans = RankingPositionText.transform;
            // The callback applies only the scale, so the text pops in size without an alpha fade.
            var coroutine = UiEffects.FadeIn(0.3f, Vector3.one * 3, (alpha, scale) =>
            {
                trans.localScale = scale;
            });

            // Stopping first keeps two scale animations from fighting over the same transform when
            // rankings change quickly.
            UiManager.StopUiCoroutines(RankingPositionText.gameObject);
            UiManager.StartUiCoroutine(coroutine, RankingPositionText.gameObject);
        }

        private void UpdateConnectionStatus()
        {
            // Update the connection status indicator at a given interval
            if (Time.unscaledTime - lastConnectionStatusUpdate < ConnectionStatusUpdateInterval)
            {
                return;
            }

            lastConnectionStatusUpdate = Time.unscaledTime;

            // With no client or connection, ping stays 0 and the indicator shows green.
            int ping = 0;
            if (Client.Instance != null && Client.Instance.Connection != null)
            {
                ping = Client.Instance.Connection.GetPingMs();
            }

            // Interpolate between colors based on ping
            float t = Mathf.InverseLerp(30.0f, 500.0f, ping);

            // Interpolate between two colors
            Color green = new Color(0.2f, 0.8039216f, 0.2f);
            Color col = Color.Lerp(green, Color.red, t);

            ConnectionStatusImage.color = col;
        }

        private void UpdateCountdown()
        {
            // Stop countdown UI 1 second after the countdown HAS ended
            float timeLeft = countdownStartTime - NetplayManager.Time;
            // The countdown stays visible for one second past zero so the Go sprite can show.
            if (timeLeft <= -1.00f)
            {
                CountdownEnabled = false;
                return;
            }

            // Update countdown UI
            int secondsLeft = (int)System.Math.Ceiling(timeLeft);

            bool secondChanged = secondsLeft != prevCountdownSecond;
            if (secondChanged)
            {
                PulsateCountdown();
            }

            prevCountdownSecond = secondsLeft;

            if (secondsLeft > 0)
            {
                // When more seconds remain than there are sprites, the image gets a null sprite
                // rather than an index error.
                CountdownImage.sprite = (secondsLeft <= CountdownSprites.Length) ? CountdownSprites[secondsLeft - 1] : null;
            }
            else if (secondsLeft == 0)
            {
                CountdownImage.sprite = CountdownGoSprite;
            }
        }

        /// <summary>
        /// startTime is on the NetplayManager.Time clock, the same clock UpdateCountdown subtracts.
        /// </summary>
        public void StartCountdown(float startTime)
        {
            // Start countdown UI
            countdownStartTime = startTime;
            CountdownEnabled = true;
        }

        private void PulsateCountdown()
        {
            // The pulse is skipped while the HUD object is inactive in the hierarchy, so its
            // second change passes without animation.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }


            UiEffects.FadeInOut(CountdownImage, 0.2f, 0.2f, 0.6f, Vector3.one * 2, Vector3.one, null);
        }

        #region Ingame messages

        /// <summary>
        /// Destroys every existing clone before building the new array. Callers therefore get
        /// exactly newAmount fresh stars.
        /// </summary>
        private void CreateHitRatingStars(int newAmount)
        {
            for (int i = 0; i < hitRatingStars.Length; i++)
            {
                Destroy(hitRatingStars[i].gameObject);
            }

            hitRatingStars = new RectTransform[newAmount];
            for (int i = 0; i < newAmount; i++)
            {
                var star = Instantiate(HitRatingStarTemplate);
                star.gameObject.SetActive(true);
                // Passing false keeps the template's local layout values instead of its world
                // position.
                star.transform.SetParent(HitRatingStarTemplate.transform.parent, false);
                hitRatingStars[i] = star;
            }
        }

        public void ShowHitRating(HitRating hitRating)
        {
            ShowHitRating(hitRating.Stars, hitRating.Description);
        }

        /// <summary>
        /// The star array only grows. A 7-star rating with 5 stars rebuilds to 7, and a later
        /// 3-star rating activates the first 3 and hides the other 4.
        /// </summary>
        private void ShowHitRating(int stars, string description)
        {
            UiManager.StopUiCoroutines(HitRatingBox.gameObject);

            if (hitRatingStars.Length < stars)
            {
                CreateHitRatingStars(stars);
            }

            // Show rating amount of stars
            for (int i = 0; i < hitRatingStars.Length; i++)
            {
                var star = hitRatingStars[i];
                star.gameObject.SetActive(i < stars);
            }

            HitRatingText.text = description;

            // The third argument is the hold time, as ShowNotification's stayTime shows, so the
            // rating stays about 2 seconds between 0.3-second fades.
            var coroutine = UiEffects.FadeInOut(0.3f, 0.3f, 2.0f, Vector3.one * 1.5f, Vector3.one, (alpha, scale) =>
            {
                HitRatingBox.alpha = alpha;
                HitRatingBox.transform.localScale = scale;
            });

            UiManager.StartUiCoroutine(coroutine, HitRatingBox.gameObject);
        }

        #endregion

        #region UI Callbacks

        /// <summary>
        /// Static, and also called from Update when Escape is released.
        /// </summary>
        private static void OnPauseButtonClicked()
        {
            MenuManager.ActivateMenu<PauseMenu>();
        }

        /// <summary>
        /// With no DerbyGameState the request is skipped and the button stays visible.
        /// </summary>
        private void OnRespawnButtonClicked()
        {
            var gameState = DerbyGameState.Instance;
            if (gameState == null)
            {
                return;
            }

            gameState.RequestSpawn();
            RespawnButton.gameObject.SetActive(false);
        }

        #endregion

        #region Indicators

        /// <summary>
        /// Skips on unchanged health even if maxHealth changed. A maxHealth of 0 gives a full bar,
        /// and 75 of 100 gives 0.75.
        /// </summary>
        public void SetPlayerHealth(int health, int maxHealth)
        {
            if (health == previousHealth)
            {
                return;
            }

            HealthText.text = health.ToString();

            previousHealth = health;

            if (maxHealth == 0)
            {
                targetHealthBarFillAmount = 1.0f;
            }
            else
            {
                targetHealthBarFillAmount = (float)health / maxHealth;
            }
        }

        /// <summary>
        /// The negated comparison also catches NaN and negative values. In those cases maxTime
        /// becomes 1 and the target equals timeLeft. The ratio is not clamped, so 1.5 of 3 gives
        /// 0.5.
        /// </summary>
        public void SetNitro(float timeLeft, float maxTime)
        {
            if (!(maxTime > 0))
            {
                maxTime = 1;
            }

            targetNitroFillAmount = timeLeft / maxTime;
        }

        public void SetRespawnButtonEnabled(bool enable)
        {
            RespawnButton.gameObject.SetActive(enable);

            if (enable)
            {
                // A CanvasGroup is added if absent so the button's alpha can be faded.
                var canvasGroup = RespawnButton.TryAddComponent<CanvasGroup>();
                var coroutine = UiEffects.FadeIn(0.3f, Vector3.one * 1.5f, (alpha, scale) =>
                {
                    canvasGroup.alpha = alpha;
                    RespawnButton.transform.localScale = scale;
                });

                UiManager.StopUiCoroutines(RespawnButton.gameObject);
                UiManager.StartUiCoroutine(coroutine, RespawnButton.gameObject);
            }
        }

        public void ShowNotification(string messageText, float stayTime = 3)
        {
            UiManager.StopUiCoroutines(NotificationCanvasGroup.gameObject);

            NotificationText.text = messageText;

            var coroutine = UiEffects.FadeInOut(0.3f, 0.3f, stayTime, Vector3.one * 1.5f, Vector3.one, (alpha, scale) =>
            {
                NotificationCanvasGroup.alpha = alpha;
                NotificationText.rectTransform.localScale = scale;
            });

            UiManager.StartUiCoroutine(coroutine, NotificationCanvasGroup.gameObject);
        }

        /// <summary>
        /// The receiver is checked first, so if the local player is both receiver and inflicter,
        /// the "You were wrecked by" text is used. Names pass through ToRichText.
        /// </summary>
        public void ShowWreckedNotification(PlayerState receiver, PlayerState inflicter = null)
        {
            string notificationText;
            if (receiver.isLocalPlayer)
            {
                notificationText = inflicter != null ? string.Format("You were wrecked by {0}!", inflicter.Name.ToRichText()) : "You were wrecked!";
            }
            else if (inflicter != null && inflicter.isLocalPlayer)
            {
                notificationText = string.Format("You wrecked {0}!", receiver.Name.ToRichText());
            }
            else
            {
                notificationText = string.Format(WreckedTextFormat, receiver.Name.ToRichText());
            }

            ShowNotification(notificationText);
        }

        public void ShowContactTimerExpiredNotification(PlayerState receiver)
        {
            // The local player gets a fixed text. Other players go through
            // ContactTimerExpiredTextFormat.
            string notificationText = receiver.isLocalPlayer ? "Your contact timer expired!" : string.Format(ContactTimerExpiredTextFormat, receiver.Name.ToRichText());
            ShowNotification(notificationText);
        }

        #endregion

        #region Challenge completion

        /// <summary>
        /// Level-ups take priority: a showing challenge ribbon is hidden before the level-up
        /// display shows.
        /// </summary>
        public void ShowLeveledUpNotification(DerbyPlayerProfile profile)
        {
            if (ChallengeCompletionNotification.IsShowing)
            {
                ChallengeCompletionNotification.Hide();
            }

            LeveledUpNotification.Show(profile.Rank);
        }

        public void ShowChallengeCompletionNotification(Challenge challenge)
        {
            // The ribbon is dropped, not queued, while a level-up is showing or pending.
            if (LeveledUpNotification.IsShowing || LeveledUpNotification.IsShowPending)
            {
                return;
            }

            ChallengeCompletionNotification.Show(challenge);
        }

        #endregion

        #region Testing

        [ContextMenu("Test wrecked notification")]
        private void TestWreckedNotification()
        {
            // With two or more players, Random.Range(0, 2) returns 0 or 1 and picks which of the
            // first two is the receiver. A lone player is wrecked with no inflicter.
            var players = DerbyGameState.Instance.Players;
            if (players.Count >= 2)
            {
                if (UnityEngine.Random.Range(0, 2) == 1)
                {
                    ShowWreckedNotification(players[0], players[1]);
                }
                else
                {
                    ShowWreckedNotification(players[1], players[0]);
                }
            }
            else if (players.Count == 1)
            {
                ShowWreckedNotification(players[0]);
            }
        }

        [ContextMenu("Test contact timer expired notification")]
        private void TestContactTimerExpiredNotification()
        {
            ShowContactTimerExpiredNotification(DerbyGameState.Instance.LocalPlayerState);
        }

        [ContextMenu("Test leveled up notification")]
        private void TestLeveledUp()
        {
            ShowLeveledUpNotification(DerbyPlayerProfile.Instance);
        }

        [ContextMenu("Test challenge completion notification")]
        private void TestChallengeCompletion()
        {
            var challenges = ChallengeManager.Challenges;
            if (challenges.Length == 0)
            {
                return;
            }

            // The integer overload of Random.Range excludes its upper bound, so the index stays
            // within the array.
            var randomChallenge = challenges[UnityEngine.Random.Range(0, challenges.Length)];
            ShowChallengeCompletionNotification(randomChallenge);
        }

        /// <summary>
        /// Static so the console can call it. It reaches the instance through
        /// DerbyGameState.DerbyHudPart and does nothing when no game state exists.
        /// </summary>
        private static void CmdTestChallengeRibbon()
        {
            var state = DerbyGameState.Instance;
            if (state == null)
            {
                return;
            }

            var hudPart = state.DerbyHudPart;
            hudPart.TestChallengeCompletion();
        }

        /// <summary>
        /// Same route as CmdTestChallengeRibbon, but shows the level-up display for the current
        /// profile.
        /// </summary>
        private static void CmdTestLeveledUp()
        {
            var state = DerbyGameState.Instance;
            if (state == null)
            {
                return;
            }

            var hudPart = state.DerbyHudPart;
            hudPart.TestLeveledUp();
        }

        #endregion
    }
}
