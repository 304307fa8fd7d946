/*
 * Plays camera animation clips from a list on the main camera's Animation component, in random
 * order. PlayRandomClip picks a clip and caches its AnimationState. While a clip is playing,
 * Update reads that state each frame and cross-fades to another random clip once the current one
 * is 95% done. Enabling the component stops the camera animation and starts a fresh clip without a
 * cross-fade.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derby.UI
{
    public class MenuCameraAnimator : MonoBehaviour
    {
        public Animation Animation { get; private set; }

        public List<AnimationClip> AnimationClips;

        public float AnimationSpeed = 1.0f;

        public AnimationClip CurrentAnimationClip
        {
            // Throws while currentClipIndex is still -1, so read it only after a clip has been
            // played.
            get { return AnimationClips[currentClipIndex]; }
        }

        private AnimationState animationState;
        /// <summary>
        /// -1 means no clip has been played yet, so the first random pick may choose any index.
        /// </summary>
        private int currentClipIndex = -1;

        protected virtual void Awake()
        {
            // The component is put on Camera.main, not on this object, so the animation moves the
            // main camera.
            Animation = Camera.main.TryAddComponent<Animation>();
        }

        protected virtual void OnEnable()
        {
            Animation.Stop();

            PlayRandomClip(crossFade: false, crossFadeTime: 0.3f);
        }

        protected virtual void Update()
        {
            if (!Animation.isPlaying)
                return;

            float position = animationState.normalizedTime;
            // Switching at 95% lets the 0.3-second cross-fade overlap the tail of the current clip
            // instead of starting after it has stopped.
            if (position >= 0.95f)
                PlayRandomClip(crossFade: true, crossFadeTime: 0.3f);
        }

        private void PlayClip(int index, bool crossFade, float crossFadeTime = 0.3f)
        {
            // Out-of-range indices are ignored and leave the current clip and index unchanged.
            if (index < 0 || index > AnimationClips.Count - 1)
                return;

            currentClipIndex = index;

            if (crossFade)
                Animation.CrossFade(CurrentAnimationClip.name, fadeLength: crossFadeTime);
            else
                Animation.Play(CurrentAnimationClip.name);

            AnimationState state = Animation[CurrentAnimationClip.name];
            // Speed is applied per state each time a clip starts, so changes to AnimationSpeed
            // take effect from the next clip.
            state.speed = AnimationSpeed;
        }

        public void PlayRandomClip(bool crossFade, float crossFadeTime = 0.3f)
        {
            bool moreThanOneClip = AnimationClips.Count > 1;
            List<int> indicesToPlay = new List<int>();
            
            // Example: with 3 clips and clip 1 playing, the candidates are 0 and 2. With a single
            // clip, that clip is the only candidate and plays again.
            for (int i = 0; i < AnimationClips.Count; i++)
            {
                // There's more than one animation to play, and the current animation is the one we want to skip
                if (i == currentClipIndex && moreThanOneClip)
                    continue;

                indicesToPlay.Add(i);
            }

            int nextClipIndex = indicesToPlay[Random.Range(0, indicesToPlay.Count)];
            PlayClip(nextClipIndex, crossFade: crossFade, crossFadeTime: crossFadeTime);

            // Cached so Update can poll normalizedTime without looking the state up every frame.
            animationState = Animation[CurrentAnimationClip.name];
        }
    }
}
