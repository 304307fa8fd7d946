/*
 * Runs one tutorial step. Each frame the step checks whether its menu is active and calls its
 * enter and leave hooks when that changes. It can also show a tutorial message box that slides
 * toward a configured position. TutorialManager calls OnEnable when the step starts, Update every
 * frame, and OnLeftContext plus OnDisable when it ends. The message box and the last closed box's
 * position are static, so all steps share one current box. A box opened in the same frame another
 * one closed appears where the old one was.
 */
namespace Derby.Tutorial.Steps {
    using System;
    using System.Collections.Generic;
    using AlvoLor.UI;
    using AlvoLor.UI.Menus;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class TutorialStep {
        /// <summary>
        /// Width used when a caller or the message file gives none, or gives a negative one.
        /// </summary>
        private const float DefaultMaxWidth = 900f;
        /// <summary>
        /// Anchored position the box slides toward in Update; ConfigureMessageBox sets it each time
        /// a box is shown.
        /// </summary>
        protected Vector3 BoxEndPosition;
        
        /// <summary>
        /// Blocking planes created for this step's boxes; CloseMessageBox destroys them when the
        /// step is disabled.
        /// </summary>
        private readonly List<RectTransform> disposables = new List<RectTransform>();
        /// <summary>
        /// World centre of the last closed box and the frame it closed on; ShowMessage reads both
        /// to place the next box.
        /// </summary>
        private static Vector3 prevMessageBoxWorldPosition;
        private static int prevMessageBoxFrame;

        protected TutorialStep(string id, Type menuType) {
            Id = id;
            MenuType = menuType;
        }

        public string Id { get; private set; }
        public Type MenuType { get; protected set; }
        public bool IsInCorrectContext { get; private set; }

        /// <summary>
        /// Shared by every step; each ShowMessage replaces it with the newly created box, so Update
        /// and CloseMessageBox act on the newest one.
        /// </summary>
        protected static MessageBox MessageBox { get; private set; }

        /// <summary>
        /// The lerp factor is deltaTime times 10. At 60 fps that is about 0.17, so each frame the
        /// box covers a sixth of the remaining distance and eases in rather than jumping.
        /// </summary>
        public virtual void Update() {
            UpdateContext();
            if (MessageBox != null) {
                var pos = MessageBox.RectTransform.anchoredPosition;
                var target = (Vector2) BoxEndPosition;
                pos = Vector2.Lerp(pos, target, Time.deltaTime * 10f);
                MessageBox.RectTransform.anchoredPosition = pos;
            }
        }

        /// <summary>
        /// The hooks fire only on a change of result, not on every frame the result holds.
        /// </summary>
        private void UpdateContext() {
            bool newCorrectContext = EvaluateContext();
            if (newCorrectContext && !IsInCorrectContext) {
                IsInCorrectContext = true;
                OnEnteredContext();
            } else if (!newCorrectContext && IsInCorrectContext) {
                IsInCorrectContext = false;
                OnLeftContext();
            }
        }

        /// <summary>
        /// Resetting to false means the first Update fires OnEnteredContext when the step's menu is
        /// already open.
        /// </summary>
        public virtual void OnEnable() {
            IsInCorrectContext = false;
        }

        public virtual void OnDisable() {
            CloseMessageBox();
        }

        /// <summary>
        /// The box is closed only while it still has focus; otherwise it is left as it is.
        /// </summary>
        private void CloseMessageBox() {
            for (int i = 0; i < disposables.Count; i++) {
                var disposable = disposables[i];
                if (disposable == null) continue;
                UnityEngine.Object.Destroy(disposable.gameObject);
            }
            if (MessageBox != null && MessageBox.HasFocus) {
                MessageBox.Close();
            }
        }

        /// <summary>
        /// A null MenuType makes the step valid anywhere. Otherwise the active menu's exact type
        /// must match, so a subclass of MenuType does not count.
        /// </summary>
        public virtual bool EvaluateContext() {
            if (MenuType == null) return true;
            var currentMenu = GetActiveMenu();
            if (currentMenu == null) return false;
            return currentMenu.GetType() == MenuType;
        }

        /// <summary>
        /// Opens the step's menu from its prefab when it is not already active; does nothing when
        /// there is no MenuType or no prefab.
        /// </summary>
        public virtual void ForceContext() {
            if (MenuType == null) return;
            Menu currentMenu = GetActiveMenu();
            if (currentMenu != null && currentMenu.GetType() == MenuType) return;
            Menu prefab = MenuManager.GetMenuPrefab(MenuType);
            if (prefab == null) return;
            MenuManager.ActivateMenuByPrefab<Menu>(prefab);
        }

        public virtual void OnEnteredContext() {}
        public virtual void OnLeftContext() {}

        /// <summary>
        /// Records where and when this box closed, so a box opened later in the same frame starts
        /// from this spot.
        /// </summary>
        private void OnMessageBoxClosed() {
            var menuRect = MessageBox.RectTransform;
            prevMessageBoxWorldPosition = menuRect.TransformPoint(menuRect.rect.center);
            prevMessageBoxFrame = Time.frameCount;
        }

        /// <summary>
        /// Looks up text and layout under the step's Id; logs a warning and returns null when the
        /// file has no such message.
        /// </summary>
        protected MessageBox ShowMessage() {
            TutorialMessage message = TutorialManager.GetTutorialMessage(Id);
            if (message == null) {
                Debug.LogWarningFormat("Could not find a message for tutorial step \"{0}\".", Id);
                return null;
            }
            return ShowMessage(message.Text, message.Anchor, message.Pivot, message.Position, message.MaxWidth);
        }

        protected MessageBox ShowMessage(string text) {
            return ShowMessage(text, new Vector2(0.5f, 0.5f), Vector2.zero, DefaultMaxWidth);
        }

        /// <summary>
        /// The pivot also serves as the anchors, and the text comes from the step's own message.
        /// </summary>
        protected MessageBox ShowMessage(Vector2 pivot, Vector2 position, float maxWidth = DefaultMaxWidth) {
            return ShowMessage(GetText(), pivot, pivot, position, maxWidth);
        }

        protected MessageBox ShowMessage(Vector2 anchors, Vector2 pivot, Vector2 position, float maxWidth = DefaultMaxWidth) {
            return ShowMessage(GetText(), anchors, pivot, position, maxWidth);
        }

        protected MessageBox ShowMessage(string text, Vector2 pivot, Vector2 position, float maxWidth = DefaultMaxWidth) {
            return ShowMessage(text, pivot, pivot, position, maxWidth);
        }

        protected MessageBox ShowMessage(string text, Vector2 anchors, Vector2 pivot, Vector2 position, float maxWidth = DefaultMaxWidth) {
            return ShowMessage("Tutorial", text, anchors, pivot, position, maxWidth);
        }

        /// <summary>
        /// A negative width, such as the -1 kept by a message without maxWidth, becomes 900.
        /// </summary>
        protected MessageBox ShowMessage(string title, string text, Vector2 anchors, Vector2 pivot, Vector2 position, float maxWidth = DefaultMaxWidth) {
            if (maxWidth < 0f) maxWidth = DefaultMaxWidth;
            MenuManager manager = MenuManager.Instance;
            MessageBox = UnityEngine.Object.Instantiate(manager.MessageBoxPrefab);
            MessageBox.Title = title;
            MessageBox.Text = text;
            MessageBox.SetOptions(MessageBox.MessageBoxOptions.Options);
            MessageBox.Buttons[0].Text.text = "Next";
            MessageBox.DisableBackButton = true;
            MessageBox.TransitionMethod = AlvoLor.UI.Menus.Transitions.MenuTransitionMethod.Disappear;
            // Subscribes before activation so that closing the box records its position for the
            // next one.
            MessageBox.OnClosed += OnMessageBoxClosed;
            MenuManager.ActivateMenu(MessageBox);
            ConfigureMessageBox(anchors, pivot, position, maxWidth);
            // Forces a layout pass so the content size fitter has set the box height before
            // rect.height is read below.
            Canvas.ForceUpdateCanvases();
            
            // True only when some box closed earlier in this same frame.
            bool hasPrevious = prevMessageBoxFrame == Time.frameCount;
            var menuRect = MessageBox.RectTransform;
            Vector2 newPosition;
            if (hasPrevious) {
                // Converts the old centre into the new box's space and shifts it by the pivot's
                // distance from the centre. For example, pivot x 1 with width 900 adds 450, so the
                // new box starts over the old one.
                var localPos = menuRect.InverseTransformPoint(prevMessageBoxWorldPosition);
                var rect = menuRect.rect;
                newPosition = localPos + new Vector3((menuRect.pivot.x - 0.5f) * rect.width, (menuRect.pivot.y - 0.5f) * rect.height);
            } else {
                // Otherwise the box starts at the bottom centre of the UI camera's view, lowered
                // by half its height and keeping its current x; Update then slides it to
                // BoxEndPosition.
                var uiCamera = UiManager.Instance.UiCamera;
                var target = uiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, 0f));
                var localTarget = menuRect.InverseTransformPoint(target);
                localTarget.x = menuRect.anchoredPosition.x;
                newPosition = localTarget + new Vector3(0f, 0f - (menuRect.rect.height / 2));
            }
            MessageBox.RectTransform.anchoredPosition = newPosition;

            return MessageBox;
        }

        private void ConfigureMessageBox(Vector2 anchors, Vector2 pivot, Vector2 position, float maxWidth) {
            var layout = MessageBox.TryAddComponent<VerticalLayoutGroup>();
            // With a fixed width from sizeDelta, the fitter below grows the height to the content.
            layout.childForceExpandWidth = false; // Content size fitter in child handles this
            layout.childForceExpandHeight = false; // Content size fitter in child handles this
            layout.childAlignment = TextAnchor.MiddleCenter;
            var fitter = MessageBox.TryAddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            RectTransform root = MessageBox.RectTransform;
            root.anchorMin = anchors;
            root.anchorMax = anchors;
            root.pivot = pivot;
            root.sizeDelta = new Vector2(maxWidth, root.sizeDelta.y); // Content size fitter obtains height
            this.BoxEndPosition = position;
            // Moves the blocking plane beside the box and stretches it over the parent. Setting it
            // to the box's sibling index pushes the box one place up, so the plane is drawn just
            // behind the box.
            RectTransform plane = MessageBox.BlockingPlane;
            plane.SetParent(root.parent);
            plane.FullStretch();
            plane.SetSiblingIndex(root.GetSiblingIndex());
            disposables.Add(plane);
        }

        protected void GoToStep(TutorialStep step) {
            TutorialManager.SetStep(step);
        }

        protected void GoToNextStep() {
            TutorialManager.GoToNextStep();
        }

        protected T GetMenu<T>() where T : Menu {
            // Null when the active menu is not a T.
            return MenuManager.MainWindow.ActiveMenu as T;
        }

        protected Menu GetActiveMenu() {
            return (MenuManager.MainWindow != null) ? MenuManager.MainWindow.ActiveMenu : null;
        }

        protected string GetText() {
            return GetText(Id);
        }

        protected string GetText(string id) {
            TutorialMessage message = TutorialManager.GetTutorialMessage(id);
            // Gives an empty string rather than null when the id has no message.
            return (message != null) ? message.Text : string.Empty;
        }
    }

}
