// Stand-in for DOTween (DG.Tweening): DOFade on UI graphics (Image, TextMeshProUGUI) tweens the
// colour's alpha on the frame loop through a coroutine on the target, then calls OnComplete.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback onComplete;
    }

    public class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Fades the alpha from its current value to endValue over duration seconds, starting on
        /// the next frame, with DOTween's default OutQuad ease.
        /// </summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            var tween = new Tweener();
            target.StartCoroutine(Fade(target, endValue, duration, tween));
            return tween;
        }

        private static IEnumerator Fade(Graphic target, float endValue, float duration, Tween tween)
        {
            float startValue = target.color.a;
            float elapsed = 0f;
            do
            {
                yield return null;
                elapsed += Time.deltaTime;
                float t = duration > 0f ? Mathf.Min(elapsed / duration, 1f) : 1f;
                float eased = 1f - (1f - t) * (1f - t);
                Color color = target.color;
                color.a = startValue + (endValue - startValue) * eased;
                target.color = color;
            }
            while (elapsed < duration);

            tween.onComplete?.Invoke();
        }
    }
}
