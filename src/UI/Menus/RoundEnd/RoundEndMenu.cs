/*
 * Animates the round-end XP progression from the level and XP the player had when the round
 * started up to the profile's current values, then opens the score menu. Each frame, Update calls
 * UpdateXpBar, which moves the delta bar toward GetTargetXpBarFill and passes the resulting XP to
 * SetXp, which redraws the bars and texts. A full bar pauses the animation behind LeveledUpBox,
 * and closing that box advances the displayed level with XP back at zero. When the displayed level
 * and XP match the profile, or ForceDone is called, OnDone schedules the score menu, and the arrow
 * buttons then switch between this menu and that score menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.Progression.Challenges;
using Derby.Progression.ChallengeModel.UI;
using Derby.Tutorial;
using Derby.UI.Components;
using AlvoLor;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Transform = UnityEngine.Transform;

namespace Derby.UI.Menus.RoundEnd
{
    public class RoundEndMenu : Menu
    {
        public LeveledUpBox LeveledUpBox;
        public Image XpBarImage;
        public Image DeltaXpBarImage;
        public RankBadgeDisplay CurrentRankBadgeDisplay;
        public RankBadgeDisplay NextRankBadgeDisplay;
        public Text RoundXpText;
        public Text ChallengeXpText;
        public Text TotalXpText;
        public Text CurrentXpText;
        public Text ReturnToLobbyText;
        public Text WaitingForServerText;
        public NpButton ArrowLeft;
        public NpButton ArrowRight;
        public NpButton QuitButton;
        public NpButton LobbyButton;
        public NpButton FindNewMatchButton;
        /// <summary>
        /// Reparented to this menu's parent the first time ShowScoreMenu runs, which takes them out
        /// of this menu's hierarchy.
        /// </summary>
        public RectTransform[] Exclude;
        public RectTransform ButtonsRoot;
        public RectTransform ReturnToLobbyCountdownRoot;
        public RectTransform LevelProgressionBox;
        public RectTransform ChallengesBox;
        /// <summary>
        /// Parent of the hidden ribbon template, found in Awake; every ribbon clone is placed under
        /// it.
        /// </summary>
        Transform challengeRibbonRoot;
        public ChallengeRibbonDisplay ChallengeRibbonTemplate;

        /// <summary>
        /// Format strings for String.Format; {0} receives the XP figure.
        /// </summary>
        public string RoundXpTextFormat = "Round XP: <color=orange>{0}</color>";
        public string ChallengeXpTextFormat = "Challenge XP: <color=orange>{0}</color>";
        public string TotalXpTextFormat = "<color=orange>+{0}</color> XP";

        /// <summary>
        /// Fill fraction the delta bar moves per second; at 0.5 an empty bar takes two seconds to
        /// fill.
        /// </summary>
        public float XpBarSpeed = 0.5f;
        readonly List<ChallengeRibbonDisplay> ribbons = new List<ChallengeRibbonDisplay>();

        /// <summary>
        /// Limits the Exclude reparenting in ShowScoreMenu to a single pass.
        /// </summary>
        bool hasUnhookedComponents;

        protected DerbyGameState.PlayerStatsProgression Progression;

        /// <summary>
        /// Set while the level-up box is open; UpdateXpBar does nothing until
        /// OnLevelUpNotificationClosed clears it.
        /// </summary>
        bool isBarPaused;
        /// <summary>
        /// Once set, the bar animation stops and ForceDone no longer triggers OnDone.
        /// </summary>
        bool isDone;
        /// <summary>
        /// Lets the first SetXp call go through even when the XP equals the default of zero.
        /// </summary>
        bool hasXpBeenSet;
        /// <summary>
        /// Rank at Progression.StartingLevel, used to turn the starting XP into a fractional level.
        /// </summary>
        Rank startingRank;
        Rank currentRank;
        int currentLevel;
        int currentXp;

        public bool IsNavigationEnabled { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // The template stays hidden and only its clones are shown; its parent becomes the
            // ribbon container.
            challengeRibbonRoot = ChallengeRibbonTemplate.transform.parent;
            ChallengeRibbonTemplate.gameObject.SetActive(false);

            XpBarImage.fillAmount = 0;
            DeltaXpBarImage.fillAmount = 0;

            WaitingForServerText.gameObject.SetActive(false);
            WaitingForServerText.text = "Returning to lobby...";

            LeveledUpBox.OnClosed += OnLevelUpNotificationClosed;

            // Fills Progression and currentRank, which UpdateXpBar reads from the first Update
            // onward.
            UpdateStats();

            ArrowRight.onClick.AddListener(OnRightArrowClicked);
            ArrowLeft.onClick.AddListener(OnLeftArrowClicked);
            QuitButton.onClick.AddListener(OnQuitButtonClicked);
            LobbyButton.onClick.AddListener(OnLobbyButtonClicked);
            FindNewMatchButton.onClick.AddListener(OnFindNewMatchButtonClicked);

            UiEffects.Pulsate(ArrowLeft.image, 1.3f, float.PositiveInfinity, Vector3.one * 1.2f);
            UiEffects.Pulsate(ArrowRight.image, 1.3f, float.PositiveInfinity, Vector3.one * 1.2f);

            var dgs = DerbyGameState.Instance;
            if (dgs != null)
            {
                // A negative ReturnToLobbyTime means there is no return-to-lobby countdown: the
                // countdown and the find-match button stay hidden and the lobby button becomes
                // Restart. The find-match button is also hidden while this instance runs the
                // server.
                ReturnToLobbyCountdownRoot.gameObject.SetActive(dgs.ReturnToLobbyTime >= 0f);
                FindNewMatchButton.gameObject.SetActive(dgs.ReturnToLobbyTime >= 0f && !NetworkServer.active);

                if (dgs.ReturnToLobbyTime < 0f)
                {
                    LobbyButton.Text.text = "Restart";
                }
            }

            // Hidden until ShowScoreMenu reveals them.
            ButtonsRoot.gameObject.SetActive(false);
        }

        public override void OnGainedFocus()
        {
            base.OnGainedFocus();

            // Focused: the left arrow is shown, and it opens the score menu.
            UpdateNavigation(true, true);
        }

        public override void OnLostFocus()
        {
            base.OnLostFocus();

            // Unfocused, with the score menu on top: the right arrow is shown, and it closes that
            // menu.
            UpdateNavigation(true, false);
        }

        protected override void Update()
        {
            base.Update();

            UpdateXpBar();
        }

        IEnumerator ShowScoreMenuDelayed()
        {
            // Two-second pause between finishing the XP animation and opening the score menu.
            yield return new WaitForSeconds(2f);
            ShowScoreMenu();
        }

        /// <summary>
        /// Stops the XP animation wherever it is; the guard keeps a second call from scheduling the
        /// score menu again.
        /// </summary>
        public void ForceDone()
        {
            if (isDone)
                return;

            isDone = true;
            OnDone();
        }

        void UpdateXpBar()
        {
            if (isBarPaused || isDone)
                return;

            // Example: fill 0.40, target 1, deltaTime 0.02 and XpBarSpeed 0.5 give 0.41; with
            // MaxXp 1000 that is 410 XP. MoveTowards never overshoots the target.
            float targetFill = GetTargetXpBarFill();
            float newFill = Mathf.MoveTowards(DeltaXpBarImage.fillAmount, targetFill, Time.deltaTime * XpBarSpeed);
            int newXp = Mathf.RoundToInt(newFill * currentRank.MaxXp);

            SetXp(newXp);

            // A full bar pauses the animation until the level-up box is closed.
            if (currentXp == currentRank.MaxXp)
            {
                ShowLevelUpNotification();
            }

            var pp = DerbyPlayerProfile.Instance;
            // The animation ends when the displayed level and XP equal the profile's; the rounded
            // XP must land exactly on pp.Xp.
            if (currentLevel == pp.Level && currentXp == pp.Xp)
            {
                isDone = true;
                OnDone();
            }
        }

        void UpdateRankBadges()
        {
            CurrentRankBadgeDisplay.Rank = currentRank;
            var maxLevel = DerbyPlayerProfileManager.Instance.MaxLevel;
            // At the maximum level there is no next rank, so the second badge receives null.
            var nextRank = currentLevel < maxLevel ? DerbyPlayerProfileManager.GetRank(currentLevel + 1) : null;
            NextRankBadgeDisplay.Rank = nextRank;
        }

        void UpdateXpTexts()
        {
            var maxLevel = DerbyPlayerProfileManager.Instance.MaxLevel;
            // At the maximum level the counter reads N/A; otherwise it reads, for example,
            // 1,250/2,000, using the current culture's group separator.
            CurrentXpText.text = currentRank.Level == maxLevel ? "N/A" : string.Format("{0:n0}/{1:n0}", currentXp, currentRank.MaxXp);

            // Moves the total text so its right edge sits at the end of the filled delta bar, but
            // never left of x = 0.
            float tw = TotalXpText.rectTransform.rect.width;
            float w = DeltaXpBarImage.rectTransform.rect.width * DeltaXpBarImage.fillAmount;
            var pos = TotalXpText.rectTransform.anchoredPosition;
            pos.x = Mathf.Max(w - tw, 0f);
            TotalXpText.rectTransform.anchoredPosition = pos;

            var pp = DerbyPlayerProfile.Instance;
            // Counts the gained XP up in step with the bar. Example: a start at level 3 with
            // 500/1000 XP is 3.5, the profile is at 4.25 and the display at 4.0, so the share is
            // 0.5/0.75 ≈ 0.67 and 300 total XP shows +200. InverseLerp clamps the share to 0..1
            // and returns 0 when the start and profile levels are equal.
            float startFractionalLevel = Progression.StartingLevel + (float) Progression.StartingXp / startingRank.MaxXp;
            float profileFractionalLevel = pp.Level + pp.LevelProgress;
            float displayedFractionalLevel = currentLevel + (float) currentXp / currentRank.MaxXp;
            float displayedShare = Mathf.InverseLerp(startFractionalLevel, profileFractionalLevel, displayedFractionalLevel);
            int xp = Progression.RoundXp + Progression.ChallengeXp;
            int displayedXp = Mathf.RoundToInt(displayedShare * xp);
            TotalXpText.text = String.Format(TotalXpTextFormat, displayedXp);
        }

        void UpdateStats()
        {
            var dgs = DerbyGameState.Instance;
            // Without a game state nothing is set and Progression stays unset.
            if (dgs == null)
                return;

            Progression = dgs.StatsProgression;

            // startingRank must be set before SetXp, whose UpdateXpTexts divides by
            // startingRank.MaxXp; SetLevel runs before SetXp because SetXp reads currentRank.
            startingRank = DerbyPlayerProfileManager.GetRank(Progression.StartingLevel);

            SetLevel(Progression.StartingLevel);
            SetXp(Progression.StartingXp);
            SetCompletedChallenges(Progression.CompletedChallenges);

            RoundXpText.text = String.Format(RoundXpTextFormat, Progression.RoundXp);
            ChallengeXpText.text = String.Format(ChallengeXpTextFormat, Progression.ChallengeXp);
        }

        float GetTargetXpBarFill()
        {
            // At the maximum level the bar is aimed at empty.
            if (currentLevel == DerbyPlayerProfileManager.Instance.MaxLevel)
                return 0f;

            var pp = DerbyPlayerProfile.Instance;
            // Below the profile's level the bar heads for full, which triggers a level-up; at the
            // profile's level it stops at the profile's progress.
            return currentLevel < pp.Level ? 1f : pp.LevelProgress;
        }

        public void SetCompletedChallenges(Dictionary<Challenge, int> completedChallenges)
        {
            // Existing ribbon objects are destroyed before one ribbon is made per entry; each
            // entry's value is its completion count.
            for (int i = 0; i < ribbons.Count; i++)
            {
                Destroy(ribbons[i].gameObject);
            }

            foreach (var kvp in completedChallenges)
            {
                var challenge = kvp.Key;
                var quantity = kvp.Value;

                CreateChallengeRibbon(challenge, quantity);
            }
        }

        void SetLevel(int newLevel)
        {
            // At the same level, the rank and badges are left unchanged.
            if (newLevel == currentLevel)
                return;

            currentLevel = newLevel;
            currentRank = DerbyPlayerProfileManager.GetRank(currentLevel);
            UpdateRankBadges();
        }

        void SetXp(int newXp)
        {
            if (newXp == currentXp && hasXpBeenSet)
                return;

            hasXpBeenSet = true;
            currentXp = newXp;
            // The base bar shows the starting XP only on the starting level and is empty on later
            // levels. Example: a start at 500 of 1000 XP gives 0.5, and 0 after a level-up.
            float startFill = 0f;
            if (currentLevel == Progression.StartingLevel)
            {
                startFill = Mathf.Clamp01((float) Progression.StartingXp / currentRank.MaxXp);
            }

            // Assigned only when it differs by more than 0.001, so frames with no change leave the
            // image untouched.
            if (Mathf.Abs(XpBarImage.fillAmount - startFill) > 0.001f)
            {
                XpBarImage.fillAmount = startFill;
            }

            DeltaXpBarImage.fillAmount = Mathf.Clamp01((float) currentXp / currentRank.MaxXp);
            UpdateXpTexts();
        }

        void ShowLevelUpNotification()
        {
            isBarPaused = true;

            LeveledUpBox.gameObject.SetActive(true);
            // Shows the rank being reached; currentLevel advances only once the box closes.
            var rank = DerbyPlayerProfileManager.GetRank(currentLevel + 1);
            LeveledUpBox.Rank = rank;
        }

        void CreateChallengeRibbon(Challenge challenge, int quantity)
        {
            var ribbon = Instantiate(ChallengeRibbonTemplate);
            ribbon.gameObject.SetActive(true);
            // worldPositionStays false keeps the clone's local layout values under the new parent.
            ribbon.RectTransform.SetParent(challengeRibbonRoot, false);
            ribbon.SetChallenge(challenge, quantity);
            ribbons.Add(ribbon);
        }

        public void SetNavigationEnabled(bool isNavigationEnabled)
        {
            IsNavigationEnabled = isNavigationEnabled;

            // With isChangingState false, the arrows follow whether this menu is active in the
            // hierarchy.
            UpdateNavigation(false, false);
        }

        public Menu ShowScoreMenu()
        {
            // Runs once: moves the Exclude transforms out to this menu's parent.
            if (!hasUnhookedComponents)
            {
                for (int i = 0; i < Exclude.Length; i++)
                {
                    var rt = Exclude[i];
                    rt.SetParent(RectTransform.parent);
                }

                hasUnhookedComponents = true;
            }

            SetNavigationEnabled(true);

            var smPrefab = DerbyGameState.Instance.GetScoreMenuPrefab();
            var currentMenu = MenuManager.MainWindow.ActiveMenu;

            // If a menu of the score menu's type is already on top, it is returned and nothing
            // else changes.
            if (currentMenu.GetType() == smPrefab.GetType())
                return currentMenu;

            // The buttons stay hidden once the lobby button has switched to the waiting text.
            if (!WaitingForServerText.gameObject.activeSelf)
            {
                ButtonsRoot.gameObject.SetActive(true);
            }

            var sm = MenuManager.ActivateMenuByPrefab<ScoreMenu>(smPrefab);
            // Gives the score menu a link back to this menu.
            sm.RoundEndMenu = this;

            return sm;
        }

        public void CloseScoreMenu()
        {
            var currentMenu = MenuManager.MainWindow.ActiveMenu;
            // Closes whatever menu is on top, unless it is this one.
            if (currentMenu == this)
                return;

            currentMenu.Close();
        }

        IEnumerator DelayedCloseScoreMenu()
        {
            // Waits five seconds before closing the score menu.
            yield return new WaitForSeconds(5f);
            CloseScoreMenu();
        }

        void UpdateNavigation(bool isChangingState, bool newIsEnabled)
        {
            // With navigation off or a tutorial running, both arrows are hidden.
            if (!IsNavigationEnabled || TutorialManager.IsTutorialInProgress)
            {
                ArrowLeft.gameObject.SetActive(false);
                ArrowRight.gameObject.SetActive(false);
                return;
            }

            // Exactly one arrow is shown: the left one while this menu is in, the right one while
            // it is not.
            var isIn = isChangingState ? newIsEnabled : gameObject.activeInHierarchy;
            ArrowLeft.gameObject.SetActive(isIn);
            ArrowRight.gameObject.SetActive(!isIn);
        }


        void OnDone()
        {
            // During a tutorial the score menu is not opened automatically.
            if (!TutorialManager.IsTutorialInProgress)
            {
                StartCoroutine(ShowScoreMenuDelayed());
            }
        }

        void OnLevelUpNotificationClosed()
        {
            // Advances to the next level with XP at zero, so the bar refills from empty, then
            // resumes the animation.
            SetLevel(currentLevel + 1);
            SetXp(0);
            isBarPaused = false;
        }

        void OnRightArrowClicked()
        {
            CloseScoreMenu();
        }

        void OnLeftArrowClicked()
        {
            ShowScoreMenu();
        }

        void OnQuitButtonClicked()
        {
            NetplayManager.Disconnect();
        }

        void OnLobbyButtonClicked()
        {
            // Without a countdown this restarts the round; with one it only swaps the buttons for
            // the waiting text.
            if (DerbyGameState.Instance.ReturnToLobbyTime < 0f)
            {
                DerbyGameMode.Instance.StartRound();
            }
            else
            {
                ButtonsRoot.gameObject.SetActive(false);
                WaitingForServerText.gameObject.SetActive(true);
            }
        }

        static void OnFindNewMatchButtonClicked()
        {
            // Sets the find-new-match flag, then disconnects as the quit button does.
            MainMenuManager.FindNewMatch = true;
            NetplayManager.Disconnect();
        }
    }
}
