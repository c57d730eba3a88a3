// Stand-in for DOTween (DG.Tweening), the tween library that Unity projects import: only the shortcuts
// that the scripts call. There is no easing: a tween sets its end value when its time is up (a punch
// ends where it began), then runs its callbacks. UnityEngine.Player advances it.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        internal float end;
        internal Action set;
        Action onStepComplete, onComplete;

        public Tween OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        public Tween OnStepComplete(Action action)
        {
            onStepComplete = action;
            return this;
        }

        internal void Finish()
        {
            set?.Invoke();
            onStepComplete?.Invoke();
            onComplete?.Invoke();
        }
    }

    public static class ShortcutExtensions
    {
        static Tween Run(float duration, Action set)
        {
            var tween = new Tween { end = Player.time + duration, set = set };
            Player.tweens.Add(tween);
            return tween;
        }

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) =>
            Run(duration, () => target.position = endValue);

        public static Tween DOMoveY(this Transform target, float endValue, float duration) =>
            Run(duration, () => target.position = new Vector3(target.position.x, endValue, target.position.z));

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration) =>
            Run(duration, () => target.localScale = endValue);

        public static Tween DORotate(this Transform target, Vector3 endValue, float duration) =>
            Run(duration, () => target.localEulerAngles = endValue);

        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Run(duration, null);

        public static Tween DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Run(duration, null);

        public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Run(duration, () => target.color = new Color(target.color.r, target.color.g, target.color.b, endValue));
    }
}
