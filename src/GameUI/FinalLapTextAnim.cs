/*
 * Plays a "final lap" banner by building, in Start, a one-shot scale animation on an
 * AnimationScript component it adds to its own GameObject. English gets a per-letter animation and
 * other languages get a single pre-made text transform. StartAnimation plays it and schedules
 * ResetAnimation through BasicCoroutineHandler once the animation and a display pause have passed.
 * Start must run before StartAnimation, because it creates the animation script and sets the
 * language flag.
 */
using System.Collections.Generic;
using ToolScripts;
using UnityEngine;

namespace GameUI
{
    public class FinalLapTextAnim : MonoBehaviour
    {
        private AnimationScript _animationScript;
        public List<Transform> letters;
        public Transform finalLapTextForeign;
        public AnimationCurve animationCurve;
        public float animationSpeed = 5f;
        public float waitForSecondsToRemoveText = 2f;

        /// <summary>
        /// Read once in Start from MultiLanguageControl. Both the animation setup and the timing in
        /// StartAnimation branch on it, so a language change afterwards is not picked up.
        /// </summary>
        private bool _isCurrentLangEnglish;
    
        private void Start()
        {
            _isCurrentLangEnglish = MultiLanguageControl.Instance.CurrentLanguage == Languages.EN;
            // The component is added at runtime, so the prefab needs no AnimationScript of its
            // own. autoStart is false so nothing plays until StartAnimation is called.
            _animationScript = gameObject.AddComponent<AnimationScript>();
            _animationScript.animationCurve = animationCurve;
            _animationScript.loopType = LoopType.Once;
            // Non-English runs at half speed because it animates one block of text instead of
            // several letters.
            _animationScript.speedFactor = _isCurrentLangEnglish? animationSpeed: animationSpeed / 2f;
            _animationScript.animatePhysics = false;
            _animationScript.autoStart = false;
        
        
            List<AnimationData> animations = new List<AnimationData>();
            
            if (_isCurrentLangEnglish){
                // Letters scale from zero to full size in list order, each starting 0.5 later than
                // the previous one. For example, delays are 0.2, 0.7 and 1.2 for the first three
                // letters.
                for (int i = 0; i < letters.Count; i++)
                {
                    AnimationData anim = new AnimationData()
                    {
                        transform = letters[i], 
                        animationType = AnimationType.Scale, 
                        startValue = Vector3.zero, 
                        destValue =  Vector3.one, 
                        localSpace = true,
                        delayOnStart = i * 0.5f + 0.2f
                    };

                    animations.Add(anim);
                }
            }
            else
            {
                AnimationData anim = new AnimationData()
                {
                    transform = finalLapTextForeign, 
                    animationType = AnimationType.Scale, 
                    startValue = Vector3.zero, 
                    destValue =  Vector3.one, 
                    localSpace = true,
                    delayOnStart = 0.5f
                };

                animations.Add(anim);
            }
            

            _animationScript.animations = animations;
        }

        public void StartAnimation()
        {
            if (_animationScript)
            {
                _animationScript.StartAnimation();
            }

            // Estimates how long the animation lasts from the same delays and speed factor used in
            // Start. With 5 letters and speed 5: (5 * 0.5 + 0.2) / 5 = 0.54. Non-English with
            // speed 5: 0.5 / 2.5 = 0.2. The reset then fires after this plus
            // waitForSecondsToRemoveText, e.g. 2.54 seconds.
            float waitTime = _isCurrentLangEnglish? (letters.Count * 0.5f + 0.2f) / animationSpeed: 0.5f / (animationSpeed / 2f) ;
            
            BasicCoroutineHandler.Instance.WaitForSeconds(waitTime + waitForSecondsToRemoveText, () =>
            {
                ResetAnimation();
            });
            
        }

        public void ResetAnimation()
        {
            if (_animationScript)
            {
                _animationScript.ResetAnimation();
            }
        }
    }
}
