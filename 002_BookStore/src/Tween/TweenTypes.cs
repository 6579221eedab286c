// The value kinds of the project's tween library (see Tween.cs): a float, and a transform's
// position, scale or rotation, with the transform.Move extension used by TopMenu.
using System;
using UnityEngine;

public static partial class Tween
{
    /// <summary>
    /// Interpolates a bare number and passes each step to the OnUpdate handlers; the class moves
    /// nothing itself. Because from starts at 0 and to at 1, handlers receive k unchanged when
    /// neither From nor To is set.
    /// </summary>
    public class TweenFloat : Base
    {
        float from, to = 1f;
        Action<float> onUpdate;

        internal TweenFloat(float tweenTime, float delay) : base(tweenTime, delay) { }

        public TweenFloat From(float value) { from = value; return this; }
        public TweenFloat To(float value) { to = value; return this; }
        public TweenFloat OnUpdate(Action<float> action) { onUpdate += action; return this; }

        protected override void Apply(float k)
        {
            // This is linear and unclamped: from 2 to 4 at k 0.25 gives 2 + 2 * 0.25 = 2.5.
            if (onUpdate != null) onUpdate(from + (to - from) * k);
        }
    }

    /// <summary>
    /// Moves a transform: local position by default, world with SetLocal(false), the
    /// RectTransform's anchored position with Anchored. Components not given by From take the
    /// value at the start; components not given by To keep the start value.
    /// </summary>
    public class TweenVector3 : Base
    {
        protected Transform transform;
        protected bool local = true;
        protected Vector3 startValue, endValue;
        bool anchored;
        /// <summary>
        /// A null slot means that component was not given. Begin fills it from the transform when
        /// the tween starts, not when it is built.
        /// </summary>
        readonly float?[] from = new float?[3], to = new float?[3];
        Action<Vector3> onUpdate;
        Action onUpdateAction;

        /// <summary>
        /// target must be a GameObject or a Component. Any other type fails the cast to Component
        /// here.
        /// </summary>
        internal TweenVector3(object target, float tweenTime, float delay) : base(tweenTime, delay)
        {
            Target(target);
            var go = target as GameObject;
            transform = go != null ? go.transform : ((Component)target).transform;
        }

        public TweenVector3 From(Vector3 v) { return From(v.x, v.y, v.z); }
        public TweenVector3 From(float x, float y, float z) { from[0] = x; from[1] = y; from[2] = z; return this; }
        public TweenVector3 FromY(float y) { from[1] = y; return this; }
        public TweenVector3 FromZ(float z) { from[2] = z; return this; }
        public TweenVector3 To(Vector3 v) { return To(v.x, v.y, v.z); }
        /// <summary>
        /// z is left as it was, so To(x, y) on its own keeps the start z. The three-argument
        /// overload sets z first and then reuses this one.
        /// </summary>
        public TweenVector3 To(float x, float y) { to[0] = x; to[1] = y; return this; }
        public TweenVector3 To(float x, float y, float z) { to[2] = z; return To(x, y); }
        public TweenVector3 ToX(float x) { to[0] = x; return this; }
        public TweenVector3 ToY(float y) { to[1] = y; return this; }
        public TweenVector3 ToZ(float z) { to[2] = z; return this; }
        /// <summary>
        /// Reading this property switches to the anchored position and returns this, so it chains
        /// like the methods. Local only restores the default after SetLocal(false).
        /// </summary>
        public TweenVector3 Anchored { get { anchored = true; return this; } }
        public TweenVector3 Local { get { local = true; return this; } }
        public TweenVector3 SetLocal(bool local) { this.local = local; return this; }
        public TweenVector3 OnUpdate(Action<Vector3> action) { onUpdate += action; return this; }
        public TweenVector3 OnUpdate(Action action) { onUpdateAction += action; return this; }

        protected virtual Vector3 Value
        {
            get
            {
                var rect = transform as RectTransform;
                // The anchored flag only counts for a RectTransform. On a plain transform the
                // local flag decides.
                if (anchored && rect != null) return rect.anchoredPosition3D;
                return local ? transform.localPosition : transform.position;
            }
            set
            {
                var rect = transform as RectTransform;
                if (anchored && rect != null) rect.anchoredPosition3D = value;
                else if (local) transform.localPosition = value;
                else transform.position = value;
            }
        }

        protected override void Begin()
        {
            Vector3 now = Value;
            // For a transform at (5, 0, 0) with FromY(2) and ToX(10), the tween starts at (5, 2,
            // 0) and ends at (10, 2, 0). An unset end component copies the start value, not the
            // transform.
            startValue = new Vector3(from[0] ?? now.x, from[1] ?? now.y, from[2] ?? now.z);
            endValue = new Vector3(to[0] ?? startValue.x, to[1] ?? startValue.y, to[2] ?? startValue.z);
        }

        protected override void Apply(float k)
        {
            Vector3 v = startValue + (endValue - startValue) * k;
            // The transform is written before the handlers run, so they see it already moved.
            Value = v;
            if (onUpdate != null) onUpdate(v);
            if (onUpdateAction != null) onUpdateAction();
        }

        protected override bool Dead()
        {
            // A destroyed transform compares equal to null, so destroying the target also ends the
            // tween.
            return base.Dead() || transform == null;
        }
    }

    /// <summary>Scales the transform's local scale.</summary>
    public class TweenScale : TweenVector3
    {
        internal TweenScale(object target, float tweenTime, float delay) : base(target, tweenTime, delay) { }

        /// <summary>
        /// Replaces the position property completely, so Anchored and the local flags have no
        /// effect on a scale tween.
        /// </summary>
        protected override Vector3 Value
        {
            get { return transform.localScale; }
            set { transform.localScale = value; }
        }
    }
}

/// <summary>
/// Rotates the transform's Euler angles (local by default). Unless DisableAngleFixing is set,
/// each angle takes the short way round, e.g. 350 to 10 turns 20 degrees.
/// </summary>
public class TweenRotate : Tween.TweenVector3
{
    bool fixAngles = true;

    internal TweenRotate(object target, float tweenTime, float delay) : base(target, tweenTime, delay) { }

    public static TweenRotate Rotate(object target, float tweenTime, float delay = 0f)
    {
        return Tween.Rotate(target, tweenTime, delay);
    }

    public TweenRotate DisableAngleFixing { get { fixAngles = false; return this; } }

    protected override Vector3 Value
    {
        get { return local ? transform.localEulerAngles : transform.eulerAngles; }
        set
        {
            if (local) transform.localEulerAngles = value;
            else transform.eulerAngles = value;
        }
    }

    protected override void Begin()
    {
        base.Begin();
        // Mathf.DeltaAngle gives the signed difference in the range -180..180. From 10 to 350, the
        // end becomes 10 + (-20) = -10, a turn of 20 degrees backwards. A target a whole turn or
        // more away collapses: 0 to 720 gives a delta of 0 and no turn.
        if (fixAngles)
            endValue = startValue + new Vector3(Mathf.DeltaAngle(startValue.x, endValue.x), Mathf.DeltaAngle(startValue.y, endValue.y), Mathf.DeltaAngle(startValue.z, endValue.z));
    }
}

public static class TweenExtensions
{
    /// <summary>Tween.Move of the component's transform.</summary>
    public static Tween.TweenVector3 Move(this Component component, float duration, float delay = 0f)
    {
        return Tween.Move(component, duration, delay);
    }
}
