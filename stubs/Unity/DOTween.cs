// Stand-in for DOTween (DG.Tweening): linear tweens of transforms and canvas groups, run in the
// engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        internal static readonly List<Tweener> running = new List<Tweener>();
        readonly Component target;
        readonly float duration;
        readonly Action<float> apply;
        Action onComplete;
        float elapsed;

        /// <summary>
        /// apply sets the value at a share of the way, from 0 (its state now) to 1 (the end value).
        /// </summary>
        internal Tweener(Component target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            running.Add(this);
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        void Complete()
        {
            running.Remove(this);
            apply(1);
            onComplete?.Invoke();
        }

        internal static void Step(float deltaTime)
        {
            foreach (var tween in running.ToArray())
            {
                // A callback of an earlier tween may have killed this one.
                if (!running.Contains(tween))
                {
                    continue;
                }
                tween.elapsed += deltaTime;
                if (tween.elapsed >= tween.duration)
                {
                    tween.Complete();
                }
                else
                {
                    tween.apply(tween.elapsed / tween.duration);
                }
            }
        }

        internal static void Stop(Component target, bool complete)
        {
            foreach (var tween in running.FindAll(t => t.target == target))
            {
                if (complete)
                {
                    tween.Complete();
                }
                else
                {
                    running.Remove(tween);
                }
            }
        }
    }

    public static class TweenExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var from = target.alpha;
            return new Tweener(target, duration, t => target.alpha = from + (endValue - from) * t);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var from = target.position;
            return new Tweener(target, duration, t => target.position = Vector3.Lerp(from, endValue, t));
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            var from = target.rotation;
            return new Tweener(target, duration, t => target.rotation = Quaternion.Lerp(from, endValue, t));
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            var from = target.localRotation;
            return new Tweener(target, duration, t => target.localRotation = Quaternion.Lerp(from, endValue, t));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return target.DOLocalRotateQuaternion(Quaternion.Euler(endValue), duration);
        }

        /// <summary>
        /// Swings about the local z axis, vibrato times back and forth, and ends where it started.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            var from = target.localRotation;
            return new Tweener(target, duration, t => target.localRotation = t < 1
                ? from * Quaternion.Euler(0, 0, strength * (fadeOut ? 1 - t : 1) * MathF.Sin(t * vibrato * MathF.PI))
                : from);
        }

        /// <summary>
        /// Stops the target's tweens where they stand.
        /// </summary>
        public static void DOKill(this Component target)
        {
            Tweener.Stop(target, false);
        }

        /// <summary>
        /// Sets the end values of the target's tweens at once and runs their OnComplete.
        /// </summary>
        public static void DOComplete(this Component target)
        {
            Tweener.Stop(target, true);
        }
    }
}
