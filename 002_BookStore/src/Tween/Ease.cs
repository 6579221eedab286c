// Ease curves of the project's tween library (see Tween.cs): progress 0..1 in, eased progress out.
// Each family is written once as its "in" curve; "out" is the in curve mirrored
// (1 - in(1 - t)) and "in-out" runs the in curve over the first half and the out curve over the
// second. Bounce is written as its out curve and mirrored the other way.
using System;

public static partial class Tween
{
    public static class Ease
    {
        const float Back = 1.70158f;

        static float Out(Func<float, float> easeIn, float t) { return 1f - easeIn(1f - t); }
        static float InOut(Func<float, float> easeIn, float t) { return t < 0.5f ? easeIn(2f * t) / 2f : 1f - easeIn(2f - 2f * t) / 2f; }

        public static float linear(float t) { return t; }

        public static float easeInQuad(float t) { return t * t; }
        public static float easeOutQuad(float t) { return Out(easeInQuad, t); }
        public static float easeInOutQuad(float t) { return InOut(easeInQuad, t); }

        public static float easeInCubic(float t) { return t * t * t; }
        public static float easeOutCubic(float t) { return Out(easeInCubic, t); }
        public static float easeInOutCubic(float t) { return InOut(easeInCubic, t); }

        public static float easeInQuart(float t) { return t * t * t * t; }
        public static float easeOutQuart(float t) { return Out(easeInQuart, t); }
        public static float easeInOutQuart(float t) { return InOut(easeInQuart, t); }

        public static float easeInQuint(float t) { return t * t * t * t * t; }
        public static float easeOutQuint(float t) { return Out(easeInQuint, t); }
        public static float easeInOutQuint(float t) { return InOut(easeInQuint, t); }

        public static float easeInSine(float t) { return 1f - (float)Math.Cos(t * Math.PI / 2); }
        public static float easeOutSine(float t) { return Out(easeInSine, t); }
        public static float easeInOutSine(float t) { return InOut(easeInSine, t); }

        public static float easeInExpo(float t) { return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10); }
        public static float easeOutExpo(float t) { return Out(easeInExpo, t); }
        public static float easeInOutExpo(float t) { return InOut(easeInExpo, t); }

        public static float easeInCirc(float t) { return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t)); }
        public static float easeOutCirc(float t) { return Out(easeInCirc, t); }
        public static float easeInOutCirc(float t) { return InOut(easeInCirc, t); }

        // Pulls back about 10% below the start before going to the end.
        public static float easeInBack(float t) { return t * t * ((Back + 1f) * t - Back); }
        public static float easeOutBack(float t) { return Out(easeInBack, t); }
        public static float easeInOutBack(float t) { return InOut(easeInBack, t); }

        // A sine wave of period 0.3 growing exponentially, reaching 1 at t = 1.
        public static float easeInElastic(float t)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3));
        }
        public static float easeOutElastic(float t) { return Out(easeInElastic, t); }
        public static float easeInOutElastic(float t) { return InOut(easeInElastic, t); }

        // Four parabolic arcs of shrinking height landing at 1.
        public static float easeOutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
        public static float easeInBounce(float t) { return 1f - easeOutBounce(1f - t); }
        public static float easeInOutBounce(float t) { return InOut(easeInBounce, t); }
    }
}
