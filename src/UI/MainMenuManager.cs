/*
 * Runs the main menu scene. On wake it spawns a display-only copy of the selected car at a spawn
 * point and may start a random looping music track. On start it shows that car, switches to the
 * main menu camera animation and chooses the first menu. When no client or server is active, that
 * choice shows the title screen on the first visit only. On later visits it tries a "main_menu" ad
 * and then opens the main menu, or the online match menu when FindNewMatch was set. An ad closing
 * or a one-second fallback finishes that redirect, and a guard flag stops it from running twice.
 */
using System.Collections;
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Progression;
using Derby.Tutorial;
using Derby.UI.Menus;
using AlvoLor.Ads;
using AlvoLor.Audio;
using AlvoLor.Core;
using AlvoLor.Networking;
using AlvoLor.Networking.StateSyncing;
using AlvoLor.UI;
using AlvoLor.World.Actors;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace Derby.UI
{
    public class MainMenuManager : Manager<MainMenuManager>
    {
        private const string MainMenuAdName = "main_menu";

        public Transform CarSpawnPoint;

        public static DerbyCar CarPrefab
        {
            get { return Instance.carPrefab; }
            set { SetCarPrefab(value); }
        }

        public static DerbyCar CarInstance
        {
            get { return Instance.carInstance; }
            private set { Instance.carInstance = value; }
        }

        private DerbyCar carPrefab;
        private DerbyCar carInstance;

        /// <summary>
        /// Static, so it outlives this manager instance; the title screen appears once per
        /// application run, and every later visit to the menu skips it.
        /// </summary>
        private static bool hasTitleScreenBeenShown;

        /// <summary>
        /// Indicates whether we should find a new match after showing the main menu.
        /// </summary>
        public static bool FindNewMatch;

        public List<AudioClip> MusicClips;

        /// <summary>
        /// Set by CompleteRedirect; both the ad-closed path and the delayed fallback check it so
        /// navigation happens once per manager instance.
        /// </summary>
        private bool hasCompletedRedirect;

        public MenuCameraAnimator MainMenuCameraAnimator;
        public MenuCameraAnimator GarageMenuCameraAnimator;

        public MenuCameraAnimator MenuCameraAnimator
        {
            get { return menuCameraAnimator; }
            set { SetMenuCameraAnimator(value); }
        }

        private MenuCameraAnimator menuCameraAnimator;

        protected override void AwakeManager()
        {
            base.AwakeManager();

            // Spawning happens here so that StartManager can activate carInstance; SetCarPrefab
            // also creates the instance.
            DerbyCar defaultCar = DerbyPlayerProfile.Instance.SelectedCar;
            SetCarPrefab(defaultCar);

            if (MusicClips.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Count-1 can be chosen.
                AudioClip musicClip = MusicClips[Random.Range(0, MusicClips.Count)];
                AudioSource audioSource = AudioManager.PlayClip2D(musicClip, loop: true);
                AudioCategorizer categorizer = audioSource.TryAddComponent<AudioCategorizer>();
                categorizer.Category = AudioCategory.Music;
            }
        }

        protected override void StartManager()
        {
            // Relies on AwakeManager having created the car instance through SetCarPrefab.
            carInstance.gameObject.SetActive(true);

            SetMenuCameraAnimator(MainMenuCameraAnimator);

            Redirect();
        }

        protected virtual void OnEnable()
        {
            AdManager.OnAdClosed += OnAdClosed;
        }

        protected virtual void OnDisable()
        {
            AdManager.OnAdClosed -= OnAdClosed;
        }

        private void OnAdClosed(AdPlacement adPlacement)
        {
            CompleteRedirect();
        }

        private void Redirect()
        {
            // A running client or server session means a match is in progress, so no menu or ad is
            // shown from here.
            if (NetworkClient.active || NetworkServer.active)
                return;

            if (!hasTitleScreenBeenShown)
            {
                MenuManager.ActivateMenu<TitleScreenMenu>();
                hasTitleScreenBeenShown = true;
                return;
            }

            // While the tutorial runs, the main menu opens directly with no ad and without marking
            // the redirect completed.
            if (TutorialManager.IsTutorialInProgress)
            {
                MenuManager.ActivateMenu<MainMenu>();
                return;
            }

            Debug.Log("Showing main menu ad...");
            string error;
            // Failure to show the ad is only logged; the flow continues to the menu either way.
            bool displayed = AdManager.ShowAd(MainMenuAdName, out error, false);
            if (!displayed)
                Debug.LogFormat("Could not show ad: {0}", error);

            // If OnAdClosed has already run CompleteRedirect, no further navigation is started.
            if (hasCompletedRedirect)
                return;

            // With an ad on screen, the coroutine opens the main menu after one second unless the
            // ad has closed by then. Without an ad, the redirect completes at once.
            if (displayed)
                StartCoroutine(CompleteRedirectDelayed());
            else
                CompleteRedirect();
        }

        private IEnumerator CompleteRedirectDelayed()
        {
            yield return new WaitForSeconds(1.0f);

            // The coroutine does not set the flag, so a later ad close still runs
            // CompleteRedirect. That call returns early if MainMenu is already active, or switches
            // to the online match menu if FindNewMatch is set.
            if (hasCompletedRedirect)
                yield break;

            MenuManager.ActivateMenu<MainMenu>();
        }

        private void CompleteRedirect()
        {
            if (hasCompletedRedirect)
                return;

            hasCompletedRedirect = true;

            if (FindNewMatch)
            {
                // One-shot request: cleared before use so the next visit to the menu shows the
                // main menu again.
                FindNewMatch = false;
                MenuManager.ActivateMenu<OnlineMatchMenu>();
                return;
            }

            // Window might not have been created yet, we still need to load the main menu regardless
            Window window = MenuManager.MainWindow;
            if (window != null && window.ActiveMenu is MainMenu)
                return;

            MenuManager.ActivateMenu<MainMenu>();
        }

        public static void SetCarPrefab(DerbyCar newCarPrefab)
        {
            // Reassigning the same prefab keeps the existing instance, so ResetCar costs nothing
            // when the selection is unchanged.
            if (newCarPrefab == Instance.carPrefab)
                return;

            DestroyCarInstance();

            Instance.carPrefab = newCarPrefab;

            CarInstance = Instantiate(CarPrefab, Instance.CarSpawnPoint.position, Instance.CarSpawnPoint.rotation);
            // The menu car is only for display: its network identity and state syncing are
            // switched off, and its engine sound is muted below when it has car audio.
            CarInstance.NetworkIdentity.enabled = false;
            CarInstance.GetComponent<StateSynchronizer>().enabled = false;

            CarAudio audio = CarInstance.CarAudio;
            if (audio != null)
                audio.SetEngineAudioEnabled(false);
        }

        public static void ResetCar()
        {
            SetCarPrefab(DerbyPlayerProfile.Instance.SelectedCar);
        }

        private static void DestroyCarInstance()
        {
            if (CarInstance == null)
                return;

            Destroy(CarInstance.gameObject);
        }

        public void SetMenuCameraAnimator(MenuCameraAnimator animator)
        {
            // Only one camera animator object is active at a time. If the object was inactive,
            // activating it runs MenuCameraAnimator.OnEnable, which already starts a clip. The
            // call below then picks again, avoiding that clip when more than one exists.
            if (menuCameraAnimator != null)
                menuCameraAnimator.gameObject.SetActive(false);

            menuCameraAnimator = animator;

            if (menuCameraAnimator != null)
            {
                menuCameraAnimator.gameObject.SetActive(true);
                menuCameraAnimator.PlayRandomClip(crossFade: false, crossFadeTime: 0.3f);
            }
        }
        
        /// <summary>
        /// Returns false; the static fields above are what carry state from one instance of this
        /// manager to the next.
        /// </summary>
        public override bool IsPersistentManager()
        {
            return false;
        }
    }
}
