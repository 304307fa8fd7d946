/*
 * Runs a tutorial made of a fixed, ordered list of steps, one active at a time, tracked in static
 * state. AwakeManager indexes the steps by Id and loads message texts from an XML TextAsset, and
 * StartManager begins the tutorial unless PlayerPrefs records it as finished. Each frame the
 * current step is updated, and pointers (lines plus selection frames linking an origin to a
 * target) are repositioned or discarded. Changing step always tears down the old step and every
 * pointer before enabling the next. Console commands can restart the tutorial, jump to a step or
 * reload the texts.
 */
namespace Derby.Tutorial {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using AlvoLor.Core;
    using Derby.Tutorial.Steps;
    using AlvoLor.Core.Commands;
    using AlvoLor.UI;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using System.Xml.Linq;

    public partial class TutorialManager : Manager<TutorialManager> {
        /// <summary>
        /// PlayerPrefs key; 1 means finished, and a missing key reads as 0, so the tutorial starts
        /// on first launch.
        /// </summary>
        private const string PpKeyHasFinishedTutorial = "HasFinishedTutorial";

        public LineRenderer LineRendererPrefab;
        public Sprite SelectionSprite;
        public Sprite YesButtonSprite;

        /// <summary>
        /// Index into Steps; StartTutorial sets it to -1 so that GoToNextStep lands on index 0.
        /// </summary>
        private static int stepIndex;
        private List<TutorialPointer> pointers;
        public TextAsset TutorialMessages;
        private Dictionary<string, TutorialMessage> tutorialMessages;
        
        // Steps with IDs
        private static readonly TutorialStep[] Steps = {
            new MainMenuStepF1S1(),
            new MainMenuStepF1S2(),
            new MainMenuStepF1S3(),
            new MainMenuStepF1S4(),
            new MainMenuStepF1S5(),
            new MainMenuStepF1S6(),
            new MainMenuStepF1S7(),
            new GarageMenuStep1(),
            new GarageMenuStep2(),
            new GarageMenuStep3(),
            new GarageMenuStep4(),
            new GarageMenuStep5(),
            new MainMenuStepF2S1(),
            new PracticeMenuStep1(),
            new InGameStepF1S1(),
            new InGameStepF1S2(),
            new InGameStepF1S3(),
            new InGameStepF1S4(),
            new InGameStepF1S5(),
            new InGameStepF1S6(),
            new InGameStepF1S7(),
            new InGameStepF1S8(),
            new InGameStepF1S9(),
            new InGameStepF2S1(),
            new InGameStepF2S2(),
            new InGameStepF2S3(),
            new RoundEndMenuStep1(),
            new RoundEndMenuStep2(),
            new RoundEndMenuStep3(),
            new RoundEndMenuStep4(),
            new RoundEndMenuStep5(),
            new RoundEndMenuStep6(),
            new MainMenuStepF3S1(),
        };
        /// <summary>
        /// Lets the console find a step by Id; if two steps share an Id, the later one in Steps
        /// wins.
        /// </summary>
        private static Dictionary<string, TutorialStep> stepsById;
        
        public static TutorialStep Step { get; private set; }
        public static bool IsTutorialInProgress { get; private set; }
        /// <summary>
        /// The setter does not save to disk; StopTutorial calls PlayerPrefs.Save afterwards.
        /// </summary>
        public static bool HasFinishedTutorial {
            get {
                return PlayerPrefs.GetInt(PpKeyHasFinishedTutorial) == 1;
            }
            set {
                PlayerPrefs.SetInt(PpKeyHasFinishedTutorial, value ? 1 : 0);
            }
        }
        
        protected override void AwakeManager() {
            base.AwakeManager();
            pointers = new List<TutorialPointer>();
            stepsById = new Dictionary<string, TutorialStep>();
            for (int i = 0; i < Steps.Length; i++) {
                TutorialStep step = Steps[i];
                stepsById[step.Id] = step;
            }
            LoadTutorialTexts();
        }

        protected override void StartManager() {
            base.StartManager();
            if (!HasFinishedTutorial) {
                StartTutorial();
            }
        }

        /// <summary>
        /// Pointers are updated even when no tutorial is running, so any that remain still follow
        /// or get discarded.
        /// </summary>
        protected virtual void Update() {
            if (IsTutorialInProgress) {
                Step.Update();
            }
            UpdatePointers();
        }

        /// <summary>
        /// A pointer whose target or origin has been destroyed is removed, and decrementing i keeps
        /// the next element from being skipped after RemoveAt.
        /// </summary>
        private void UpdatePointers() {
            for (int i = 0; i < pointers.Count; i++) {
                TutorialPointer pointer = pointers[i];
                if (pointer.Target == null || pointer.Origin == null) {
                    DestroyPointer(pointer);
                    pointers.RemoveAt(i);
                    --i;
                } else {
					UpdatePointer(pointer);
                }
            }
        }

        /// <summary>
        /// On the frame the pointer was created its line stays inactive and unpositioned. From the
        /// next frame on, the line is shown if ShowLine is set, and both ends are recomputed every
        /// frame.
        /// </summary>
        private void UpdatePointer(TutorialPointer pointer) {
            if (pointer.CreationFrame != Time.frameCount) {
                GameObject lineGo = pointer.LineRenderer.gameObject;
	            if (!lineGo.activeSelf && pointer.ShowLine) {
		            lineGo.SetActive(true);
	            }
	            RectTransform origin = pointer.Origin;
                RectTransform target = pointer.Target;
                Vector3 o = origin.position;
                // The line starts at the origin's pivot position and ends at the target's rect
                // centre; both ends are moved 1 unit further along z.
                Vector3 t = target.TransformPoint(target.rect.center);
	            o.z = o.z + 1;
	            t.z = t.z + 1;
	            LineRenderer line = pointer.LineRenderer;
                line.SetPosition(0, o);
                line.SetPosition(1, t);
            }

            // The overlay is snapped to the target only when it drifted more than about 0.32 world
            // units (squared distance 0.1).
            if (pointer.OverlayButton != null) {
                RectTransform rect = pointer.Overlay;
                Vector3 delta = pointer.Target.position - rect.position;
                if (delta.sqrMagnitude > 0.1f) {
                    rect.position = pointer.Target.position;
                }
            }
        }

        /// <summary>
        /// Expects a messages root holding message elements, and skips other elements. The
        /// dictionary is created first, so a missing asset, a missing root or malformed XML
        /// (XDocument.Parse throws) leaves it empty. A repeated id keeps the last entry.
        /// </summary>
        private void LoadTutorialTexts() {
            this.tutorialMessages = new Dictionary<string, TutorialMessage>();
            if (this.TutorialMessages == null) {
                Debug.LogWarning("No tutorial messages file has been assigned.");
                return;
            }
            XDocument document = XDocument.Parse(this.TutorialMessages.text);
            XElement messagesRoot = document.Element("messages");
            if (messagesRoot == null) {
                Debug.LogWarning("Could not find <messages> root in the tutorial messages file.");
                return;
            }
            foreach (XElement element in messagesRoot.Elements()) {
                if (!element.Name.LocalName.Equals("message")) continue;
                TutorialMessage message = ParseMessage(element);
                if (message == null) continue;
                this.tutorialMessages[message.Id] = message;
            }
        }

        /// <summary>
        /// Returns null for an element without an id, so the caller skips it. The text is all
        /// nested text with leading spaces removed; tabs and newlines stay.
        /// </summary>
        private static TutorialMessage ParseMessage(XElement element) {
            XAttribute idAttribute = element.Attribute("id");
            if (idAttribute == null) return null;
            string id = idAttribute.Value;
            string text = element.Value.TrimStart(' ');
            TutorialMessage msg = new TutorialMessage(id, text);
            // An unparsed pivot defaults to the centre, an unparsed anchor copies the pivot, and
            // an unparsed position is zero.
            if (!TryParseVector2(element, "pivot", id, out msg.Pivot)) {
                msg.Pivot = new Vector2(0.5f, 0.5f);
            }
            if (!TryParseVector2(element, "anchor", id, out msg.Anchor)) {
                msg.Anchor = msg.Pivot;
            }
            if (!TryParseVector2(element, "position", id, out msg.Position)) {
                msg.Position = Vector2.zero;
            }
            XAttribute maxWidthAttribute = element.Attribute("maxWidth");
            float maxWidth;
            // The invariant culture makes a value like 900.5 parse the same on every device
            // locale. Without a valid value MaxWidth stays -1, which TutorialStep replaces with
            // its default.
            if (maxWidthAttribute != null && float.TryParse(maxWidthAttribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out maxWidth)) {
                msg.MaxWidth = maxWidth;
            }
            return msg;
        }

        /// <summary>
        /// Null for an unknown id, which callers handle by warning or by using an empty text.
        /// </summary>
        public static TutorialMessage GetTutorialMessage(string id) {
            TutorialMessage msg;
            return Instance.tutorialMessages.TryGetValue(id, out msg) ? msg : null;
        }

        /// <summary>
        /// Ignored while a tutorial is running. It turns off closing menus with the back button
        /// during the tutorial.
        /// </summary>
        public static void StartTutorial() {
            if (IsTutorialInProgress) return;
            MenuManager.UseBackButtonToClose = false;
            IsTutorialInProgress = true;
            Debug.Log("Tutorial started.");
            stepIndex = -1;
            GoToNextStep();
        }

        public static void StopTutorial() {
            if (!IsTutorialInProgress) return;
            // Complete only if the current step is the last entry in Steps; stopping on any
            // earlier step reports a cancel. Either way HasFinishedTutorial becomes true below.
            bool wasIncomplete = Step != null && Array.IndexOf(Steps, Step) < Steps.Length - 1;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(wasIncomplete ? "tutorial:cancelled" : "tutorial:completed");
            MenuManager.UseBackButtonToClose = true;
            IsTutorialInProgress = false;
            HasFinishedTutorial = true;
            // Tears down the current step and forgets it, so a restart doesn't tear it down again.
            SetStep(null);
            Step = null;
            PlayerPrefs.Save();
            Debug.Log("Tutorial stopped.");
        }
        
        /// <summary>
        /// Teardown order is: leave the context if inside it, disable the step, then destroy all
        /// pointers. An index outside Steps still tears down the current step but leaves Step and
        /// stepIndex unchanged. With forceContext the new step opens its own menu.
        /// </summary>
        public static void SetStep(int index, bool forceContext = false) {
            if (Step != null) {
                if (Step.IsInCorrectContext) {
                    Step.OnLeftContext();
                }
                Step.OnDisable();
                Instance.DestroyPointers();
            }

            if (index < 0 || index > Steps.Length - 1) return;
            stepIndex = index;
            Step = Steps[stepIndex];
            Step.OnEnable();

            if (forceContext) Step.ForceContext();
        }

        /// <summary>
        /// A null step, or one not in Steps, maps to index -1 and so only tears down the current
        /// step.
        /// </summary>
        public static void SetStep(TutorialStep step, bool forceContext = false) {
            int index = step == null ? -1 : Array.IndexOf(Steps, step);
            TutorialManager.SetStep(index, forceContext);
        }

        public static void GoToNextStep() {
            TutorialManager.SetStep(stepIndex + 1);
        }

        #region Tutorial Pointers

        /// <summary>
        /// Creates one pointer per button, all drawn from the same origin.
        /// </summary>
        public static TutorialPointer[] PointToButtons(Button[] buttons, RectTransform origin, bool makeSelectable = false) {
            TutorialPointer[] pointers = new TutorialPointer[buttons.Length];
            for (int i = 0; i < buttons.Length; i++) {
                pointers[i] = PointToButton(buttons[i], origin, makeSelectable);
            }
            return pointers;
        }

        /// <summary>
        /// With makeSelectable, an invisible button is laid over the target inside the main
        /// window's view. As last sibling it is drawn on top and catches clicks, then runs the
        /// callback or else submits the real button. The real button pulsates until the pointer is
        /// destroyed.
        /// </summary>
        public static TutorialPointer PointToButton(Button button, RectTransform origin, bool makeSelectable = false, UnityAction callback = null) {
            TutorialPointer pointer = PointToObject(button.GetComponent<RectTransform>(), origin);
            if (!makeSelectable) return pointer;
            
            GameObject buttonSelector = new GameObject("OverlayButton");
            RectTransform overlay = buttonSelector.AddComponent<RectTransform>();
            var overlayButton = buttonSelector.AddComponent<Button>();
            var overlayImage = buttonSelector.AddComponent<Image>();
            overlayImage.sprite = null;
            overlayImage.color = Color.clear;
            if (callback != null) {
                // New callback from outside class
                overlayButton.onClick.AddListener(callback);
            } else {
                // Pressing invokes normal submit of prefab button
                overlayButton.onClick.AddListener(() => { button.OnSubmit(null); });
            }

            RectTransform container = MenuManager.MainWindow.View.RectTransform;
            // Parenting to the target first and stretching gives the overlay the target's rect.
            // SetParent keeps world position by default, so the move to the container keeps that
            // rect.
            overlay.SetParent(pointer.Target);
            overlay.FullStretch(); // Overlay button must follow target's size
            overlay.pivot = pointer.Target.pivot; // Preserve pivot
            overlay.SetParent(container); // Put at MainWindow, to preserve firstmost ui priority
            overlay.SetAsLastSibling(); // Highest UI z-order

            // The pulsation coroutine belongs to the origin's object, so this call, and
            // StopPulsate later, stop every UI coroutine running on the origin.
            UiManager.StopUiCoroutines(origin.gameObject); // Cancel any previous pulsations
            var buttonRect = button.GetComponent<RectTransform>();
            IEnumerator pulsation = UiEffects.Pulsate(1f, float.PositiveInfinity, Vector3.one * 1.1f, scale => {
                    buttonRect.localScale = scale;
                });
            UiManager.StartUiCoroutine(pulsation, origin.gameObject); // Will be stopped when disposing pointer

            pointer.Button = button;
            pointer.Overlay = overlay;
            pointer.OverlayButton = overlayButton;
            return pointer;
        }

        /// <summary>
        /// Creates one pointer per target, all drawn from the same origin.
        /// </summary>
        public static TutorialPointer[] PointToObjects(RectTransform[] targets, RectTransform origin) {
            TutorialPointer[] pointers = new TutorialPointer[targets.Length];
            for (int i = 0; i < targets.Length; i++) {
                pointers[i] = PointToObject(targets[i], origin);
            }
            return pointers;
        }

        /// <summary>
        /// Builds a world-space two-point line under the menu transform, hidden until UpdatePointer
        /// shows it a frame later. It also adds a sliced selection frame stretched over the target
        /// with 5 units of padding. The immediate UpdatePointer runs in the creation frame, so it
        /// skips the line and has no overlay yet.
        /// </summary>
        public static TutorialPointer PointToObject(RectTransform target, RectTransform origin) {
            TutorialPointer pointer = new TutorialPointer();

            pointer.Origin = origin;
            pointer.Target = target;
            pointer.CreationFrame = Time.frameCount;

            LineRenderer line = GameObject.Instantiate(Manager<TutorialManager>.Instance.LineRendererPrefab);
            pointer.LineRenderer = line;
            Transform lineTransform = line.transform;
            lineTransform.SetParent(Manager<MenuManager>.Instance.MenuTransform);
            lineTransform.localPosition = Vector3.zero;
            lineTransform.localRotation = Quaternion.identity;
            lineTransform.localScale = Vector3.one;
            line.useWorldSpace = true;
            line.SetVertexCount(2);
            line.gameObject.SetActive(false);

            GameObject selectionImage = new GameObject("TutorialSelectionImage");
            var selectionRect = selectionImage.AddComponent<RectTransform>();
            selectionRect.SetParent(target);
            selectionRect.FullStretch();

            var image = selectionImage.AddComponent<Image>();
            image.sprite = Manager<TutorialManager>.Instance.SelectionSprite;
            image.type = Image.Type.Sliced;
            pointer.Image = image;

            pointer.SetSelectionFramePadding(5f);
            
            Manager<TutorialManager>.Instance.pointers.Add(pointer);
            Manager<TutorialManager>.Instance.UpdatePointer(pointer);
            return pointer;
        }

        /// <summary>
        /// Called on every step change so that no pointer outlives its step.
        /// </summary>
        public void DestroyPointers() {
            for (int i = 0; i < pointers.Count; i++) {
                TutorialPointer pointer = pointers[i];
                DestroyPointer(pointer);
            }
            this.pointers.Clear();
        }

        /// <summary>
        /// Destroys the line, frame and overlay objects; the pointed-at objects themselves are not
        /// destroyed, only rescaled to one by StopPulsate.
        /// </summary>
        private void DestroyPointer(TutorialPointer pointer) {
            if (pointer.LineRenderer != null) {
                UnityEngine.Object.Destroy(pointer.LineRenderer.gameObject);
            }
            if (pointer.Image != null) {
                UnityEngine.Object.Destroy(pointer.Image.gameObject);
            }
            if (pointer.OverlayButton != null) {
                UnityEngine.Object.Destroy(pointer.OverlayButton.gameObject);
            }
            pointer.StopPulsate();
        }

        #endregion

        #region Commands

        /// <summary>
        /// tutorial_start is flagged Dev; tutorial_step and tutorial_reloadstep are flagged User.
        /// </summary>
        public static ConCommand CommandStartTutorial = new ConCommand("tutorial_start", CmdStartTutorial, "Starts the tutorial.", ConFlags.Dev);
        public static ConCommand CommandGoToStep = new ConCommand("tutorial_step", CmdGoToStep, "", ConFlags.User);
        public static ConCommand CommandReloadStep = new ConCommand("tutorial_reloadstep", CmdReloadStep, "", ConFlags.User);

        /// <summary>
        /// Stopping first lets the command restart a running tutorial from step 0; StopTutorial
        /// also marks the tutorial finished.
        /// </summary>
        private static void CmdStartTutorial(string[] parameterValues) {
            StopTutorial();
            StartTutorial();
        }

        /// <summary>
        /// Needs exactly one argument, a step Id. A stopped tutorial is started first, which
        /// enables step 0, and then the jump forces the target step's menu open.
        /// </summary>
        private static void CmdGoToStep(string[] parameterValues) {
            if (parameterValues.Length == 0 || parameterValues.Length > 1) {
                AlvoLor.Core.Console.PrintSyntaxError(CommandGoToStep, "<step ID>");
                return;
            }
            var id = parameterValues[0];
            TutorialStep step;
            if (!stepsById.TryGetValue(id, out step)) {
                AlvoLor.Core.Console.PrintWarningFormatted("Could not find step \"{0}\".", id);
                return;
            }
            if (!IsTutorialInProgress) StartTutorial();

            int index = Array.IndexOf(Steps, step);
            TutorialManager.SetStep(index, true);
        }

        private static void CmdReloadStep(string[] parameterValues) {
            Manager<TutorialManager>.Instance.tutorialMessages.Clear();
            Manager<TutorialManager>.Instance.LoadTutorialTexts();
            // Re-enters the current step with the new texts while the tutorial runs. Its OnDisable
            // then OnEnable rebuild the box.
            if (IsTutorialInProgress) TutorialManager.SetStep(stepIndex);
        }

        #endregion

        /// <summary>
        /// Marks this manager as persistent to its Manager base.
        /// </summary>
        public override bool IsPersistentManager() {
            return true;
        }
    }
}
