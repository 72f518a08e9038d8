// Stand-in for DOTween (DG.Tweening): every tween applies its end value when created and is complete at once.
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        LocalAxisAdd
    }

    public enum ShakeRandomnessMode
    {
        Full
    }

    /// <summary>A tween; here always already complete.</summary>
    public abstract class Tween
    {
        /// <summary>The tween is complete, so a coroutine yielding this goes on with the next frame.</summary>
        public YieldInstruction WaitForCompletion() => null;
    }

    public sealed class Tweener : Tween
    {
    }

    /// <summary>Its tweens ran to their ends when created, so the sequence is complete as well.</summary>
    public sealed class Sequence : Tween
    {
        public Sequence Append(Tween tween) => this;

        public Sequence Join(Tween tween) => this;
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills every running tween: none is ever running, all complete when made.</summary>
        public static void Clear(bool destroy = false)
        {
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            target.position = endValue;
            return new Tweener();
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            target.localPosition = endValue;
            return new Tweener();
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            Vector3 position = target.localPosition;
            position.x = endValue;
            target.localPosition = position;
            return new Tweener();
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                target.localRotation *= Quaternion.Euler(endValue);
            }
            else
            {
                target.rotation = Quaternion.Euler(endValue);
            }
            return new Tweener();
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                target.localRotation *= Quaternion.Euler(endValue);
            }
            else
            {
                target.localRotation = Quaternion.Euler(endValue);
            }
            return new Tweener();
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            target.rotation = endValue;
            return new Tweener();
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            target.localScale = new Vector3(endValue, endValue, endValue);
            return new Tweener();
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            target.localScale = endValue;
            return new Tweener();
        }

        /// <summary>A punch ends where it began: the scale is left as it is.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) => new Tweener();

        /// <summary>A shake ends where it began: the scale is left as it is.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) => new Tweener();

        /// <summary>Kills the target's running tweens and returns how many: none is ever running.</summary>
        public static int DOKill(this Component target, bool complete = false) => 0;
    }
}
