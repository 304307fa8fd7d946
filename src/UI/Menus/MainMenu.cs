/*
 * Drives the main menu screen. It wires each button to opening another menu, starting a purchase
 * or showing the more-games ad. On start it reports why the last session disconnected, and it
 * shows a one-time update prompt. It keeps the remove-ads button in sync with ad removal and
 * scrolls a news feed back and forth with pauses at each end. Online entry points are blocked by a
 * store-page prompt while a mandatory update is pending, and purchase callbacks are only
 * subscribed while the menu is enabled.
 */
using Derby.Garage.UI.Menus;
using Derby.Progression;
using Derby.UI.Menus.Multiplayer;
using GameAnalyticsSDK;
using AlvoLor.Ads;
using AlvoLor.Billing;
using AlvoLor.Core;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class MainMenu : DerbyMenu
    {
        /// <summary>
        /// Seconds the news feed pauses at its end and again after jumping back to the start.
        /// </summary>
        private const float ScrollStayTime = 2.0f;

        public Button OnlineMatchButton;
        public Button HostFriendMatchButton;
        public Button JoinFriendMatchButton;
        public Button PracticeButton;
        public Button GarageButton;
        public Button PlayerProfileButton;
        public Button MoreGamesButton;
        public Button OptionsButton;
        public Button RemoveAdsButton;

        public Button TestPurchaseButton;

        public Text VersionText;

        public RectTransform NewsfeedContent;
        public ScrollRect NewsFeedScrollRect;
        public float NewsFeedScrollSpeed;

        private float currentScrollStayTime;

        /// <summary>
        /// Static, so the update prompt appears once per application run even when the menu is
        /// recreated.
        /// </summary>
        private static bool hasShownUpdateMessage;

        public Sprite UpdateYesButtonSprite;

        public Product RemoveAdsProduct;

        public Product TestProduct;

        protected override void Awake()
        {
            base.Awake();

            OnlineMatchButton.onClick.AddListener(OnOnlineButtonClicked);
            HostFriendMatchButton.onClick.AddListener(OnHostFriendMatchButtonClicked);
            JoinFriendMatchButton.onClick.AddListener(OnJoinFriendMatchButtonClicked);
            GarageButton.onClick.AddListener(OnGarageButtonClicked);
            PlayerProfileButton.onClick.AddListener(OnPlayerProfileButtonClicked);
            PracticeButton.onClick.AddListener(OnPracticeButtonClicked);
            MoreGamesButton.onClick.AddListener(OnMoreGamesButton);
            OptionsButton.onClick.AddListener(OnOptionsClicked);
            RemoveAdsButton.onClick.AddListener(OnRemoveAdsButtonClicked);
            TestPurchaseButton.onClick.AddListener(OnTestPurchase);

            // Sets the initial visibility here; the event subscription keeps it current
            // afterwards.
            UpdateRemoveAdsButtonVisibility();
            DerbyAdManager.OnAreAdsRemovedChanged += OnAreAdsRemovedChanged;

            VersionText.text = Application.version;
            DisableBackButton = true;

            // The test purchase button only appears when a test product is assigned.
            TestPurchaseButton.gameObject.SetActive(TestProduct != null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // During shutdown the handler is left subscribed and the method returns without
            // touching DerbyAdManager.
            if (AlvoLorCore.IsShuttingDown)
                return;

            DerbyAdManager.OnAreAdsRemovedChanged -= OnAreAdsRemovedChanged;
        }

        protected override void Start()
        {
            base.Start();

            // Any recorded reason other than None or an app restart produces a message box.
            // Reasons without a case of their own get the generic network message.
            if (Client.DisconnectReason != DisconnectReason.AlvoLorAppRestart && Client.DisconnectReason != DisconnectReason.None)
            {
                string disconnectReason;

                switch (Client.DisconnectReason)
                {
                    case DisconnectReason.Host:
                        disconnectReason = "The host disconnected.";
                        break;
                    case DisconnectReason.Kicked:
                        disconnectReason = "You were kicked from the game.";
                        break;
                    case DisconnectReason.PausedDuringGameplay:
                        disconnectReason = "You paused the game during gameplay.";
                        break;
                    default:
                        disconnectReason = "You were disconnected due to a network problem.";
                        break;
                }

                MenuManager.ActivateMessageBox("Disconnected", disconnectReason, MessageBox.MessageBoxOptions.Ok);
            }

            // Cleared here so the same disconnect is not reported on the next visit.
            Client.DisconnectReason = DisconnectReason.None;

            if (DerbySettingsManager.IsUpdateAvailable && !hasShownUpdateMessage)
            {
                hasShownUpdateMessage = true;
                ShowUpdateNotification();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Every time the menu is enabled, the displayed car goes back to the profile's
            // selected car, replacing any other prefab set in the meantime.
            MainMenuManager.ResetCar();

            // Purchase callbacks are received only while this menu is enabled.
            BillingManager.OnPurchaseCompleted += OnPurchaseCompleted;
            BillingManager.OnPurchaseFailed += OnPurchaseFailed;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            BillingManager.OnPurchaseCompleted -= OnPurchaseCompleted;
            BillingManager.OnPurchaseFailed -= OnPurchaseFailed;
        }

        protected override void Update()
        {
            base.Update();

            UpdateNewsfeedScroller();

            // Escape, which is also Android's back key, quits the application from the main menu.
            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
                Application.Quit();
        }

        /// <summary>
        /// Each frame the pause timer counts down first. Scrolling advances by deltaTime times
        /// NewsFeedScrollSpeed once the feed is paused no longer. When the position passes 0.999, a
        /// 2-second pause starts at the end. The frame that pause runs out, the feed jumps to 0 and
        /// pauses 2 seconds again before scrolling resumes. For example, at speed 0.1 and
        /// 0.02-second frames, each frame adds 0.002, so one pass takes about 500 frames.
        /// </summary>
        private void UpdateNewsfeedScroller()
        {
            bool stillStaying = currentScrollStayTime > 0.0f;

            currentScrollStayTime -= Time.deltaTime;

            if (currentScrollStayTime > 0.0f)
                return;

            float scrollPosition = NewsFeedScrollRect.horizontalNormalizedPosition;
            bool scrollingDone = scrollPosition > 0.999f;

            // One pass is done, start from the beginning again.
            if (stillStaying && scrollingDone)
            {
                NewsFeedScrollRect.horizontalNormalizedPosition = 0.0f;
                currentScrollStayTime = ScrollStayTime;
                return;
            }

            // Stayed at edge, reset the stay time.
            if (scrollingDone)
            {
                currentScrollStayTime = ScrollStayTime;
                return;
            }

            // The per-frame step is clamped to 0..1, so a large frame time never jumps more than
            // the full width.
            scrollPosition += Mathf.Clamp(Time.deltaTime * NewsFeedScrollSpeed, 0.0f, 1.0f);
            NewsFeedScrollRect.horizontalNormalizedPosition = scrollPosition;
        }

        private void UpdateRemoveAdsButtonVisibility()
        {
            bool visible = !DerbyAdManager.AreAdsRemoved;

            RemoveAdsButton.gameObject.SetActive(visible);

            // Stops earlier effects on the button so repeated calls do not stack pulse coroutines.
            UiManager.StopUiCoroutines(RemoveAdsButton.gameObject);

            if (visible)
                UiEffects.Pulsate(RemoveAdsButton.image, 1.2f, float.PositiveInfinity, Vector3.one * 1.1f);
        }

        private void ShowUpdateNotification()
        {
            var sb = new System.Text.StringBuilder();

            // Builds rich text with size, color and italic tags; the mandatory sentence is added
            // only when the update is required.
            sb.AppendFormat("<size=60>Update <color=orange>{0}</color> is available!</size>\n", DerbySettingsManager.UpdateVersion);
            sb.AppendLine("<size=40><color=orange>New features:</color></size>\n");
            sb.Append("<size=45><i>");
            sb.Append(DerbySettingsManager.UpdateDescription);
            sb.Append("</i></size>\n\n<size=50>");

            if (DerbySettingsManager.IsUpdateMandatory)
                sb.Append("This update <color=orange>must be installed</color> to continue playing online. ");

            sb.Append("Would you like to go to the store page? </size>");

            var messageBox = MenuManager.ActivateMessageBox("Update available", sb.ToString(), MessageBox.MessageBoxOptions.YesNo);

            messageBox.OnYesClicked += () => Application.OpenURL(DerbySettingsManager.UpdateUrl);
            // Restyles the first message box button with the update sprite.
            messageBox.Buttons[0].image.sprite = UpdateYesButtonSprite;
            messageBox.MessageText.fontSize = 40;

            Vector2 maxSize = messageBox.MaxSize;
            // Raises the box's maximum height to 900 so the longer update text fits.
            maxSize.y = 900f;
            messageBox.MaxSize = maxSize;
        }

        /// <summary>
        /// Shorter prompt shown when online play is attempted while a mandatory update is pending.
        /// </summary>
        private void ShowUpdateMandatoryNotification()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendFormat("<size=60>Update <color=orange>{0}</color> is available!</size>\n\n", DerbySettingsManager.UpdateVersion);
            sb.AppendFormat("You <color=orange>must update</color> to continue playing online. Would you like to go to the store page?");

            var messageBox = MenuManager.ActivateMessageBox("Update available", sb.ToString(), MessageBox.MessageBoxOptions.YesNo);

            messageBox.OnYesClicked += () => Application.OpenURL(DerbySettingsManager.UpdateUrl);
            messageBox.Buttons[0].image.sprite = UpdateYesButtonSprite;

            Vector2 maxSize = messageBox.MaxSize;
            maxSize.y = 900f;
            messageBox.MaxSize = maxSize;
        }

        private bool VerifyCanPlayOnline()
        {
            // Online play is blocked only when an update is both available and mandatory; practice
            // and the other menus do not call this check.
            if (DerbySettingsManager.IsUpdateAvailable && DerbySettingsManager.IsUpdateMandatory)
            {
                ShowUpdateMandatoryNotification();
                return false;
            }

            return true;
        }

        private void OnAreAdsRemovedChanged(bool areRemoved)
        {
            UpdateRemoveAdsButtonVisibility();

            // The thank-you message appears only when ads become removed, not when they are
            // restored.
            if (areRemoved)
                MenuManager.ActivateMessageBox("Purchase completed", "All ads have been <color=orange>removed</color>.\nThanks for your support!", MessageBox.MessageBoxOptions.Ok);
        }

        private void OnPurchaseCompleted(Product product)
        {
            // Only the test product gets a message here; purchases of other products are not
            // reported by this handler.
            if (product == TestProduct)
                MenuManager.ActivateMessageBox("IAP successful", "Test purchase successful.", MessageBox.MessageBoxOptions.Ok);
        }

        private void OnPurchaseFailed(Product product, PurchaseFailureReason purchaseFailureReason)
        {
            if (product == TestProduct)
                MenuManager.ActivateMessageBox("IAP failed", "Test purchase failed.", MessageBox.MessageBoxOptions.Ok);
        }

        private void OnOnlineButtonClicked()
        {
            if (!VerifyCanPlayOnline())
                return;

            MenuManager.ActivateMenu<OnlineMatchMenu>();
        }

        private static void OnPracticeButtonClicked()
        {
            var hostMenu = MenuManager.ActivateMenu<HostMenu>();
            // Practice opens the host menu in LAN mode and skips the online update check.
            hostMenu.Mode = HostMenu.HostMode.Lan;
        }

        private void OnHostFriendMatchButtonClicked()
        {
            if (!VerifyCanPlayOnline())
                return;

            var hostMenu = MenuManager.ActivateMenu<HostMenu>();
            // The mode is set on the menu instance that ActivateMenu returned.
            hostMenu.Mode = HostMenu.HostMode.Private;
        }

        private void OnJoinFriendMatchButtonClicked()
        {
            if (!VerifyCanPlayOnline())
                return;

            MenuManager.ActivateMenu<JoinFriendMatchMenu>();
        }

        private static void OnGarageButtonClicked()
        {
            MenuManager.ActivateMenu<GarageMenu>();
        }

        private static void OnPlayerProfileButtonClicked()
        {
            MenuManager.ActivateMenu<PlayerProfileMenu>();
        }

        private static void OnMoreGamesButton()
        {
            // The analytics event is recorded before the ad is tried, so it counts clicks whether
            // or not the ad appears.
            GameAnalytics.NewDesignEvent("misc:clicks:moregames");

            string error;
            bool displayed = AdManager.ShowAd("more_games", out error, true);
            // Failure only logs a warning; the user gets no message.
            if (!displayed)
                Debug.LogWarningFormat("Could not show more games: {0}", error);
        }

        private static void OnOptionsClicked()
        {
            MenuManager.ActivateMenu<OptionsMenu>();
        }

        private void OnRemoveAdsButtonClicked()
        {
            BillingManager.InitiatePurchase(RemoveAdsProduct);
        }

        private void OnTestPurchase()
        {
            BillingManager.InitiatePurchase(TestProduct);
        }
    }
}
