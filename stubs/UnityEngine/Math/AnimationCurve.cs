// Stand-in for the Unity engine's AnimationCurve and Keyframe (UnityEngine): only the members this project calls.
namespace UnityEngine
{
    public partial struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // Keys sorted by time, joined by cubic Hermite segments; before the first key and after the
    // last the curve holds their values. The scenes' curves are not here, so a curve without
    // keys stands for the plain ramp from 0 to 1 over time 0 to 1.
    public partial class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
            System.Array.Sort(this.keys, (k1, k2) => k1.time.CompareTo(k2.time));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return Mathf.Clamp01(time);
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            int i = 1;
            while (i < keys.Length && keys[i].time < time)
            {
                i++;
            }
            if (i == keys.Length)
            {
                return keys[keys.Length - 1].value;
            }
            Keyframe k0 = keys[i - 1];
            Keyframe k1 = keys[i];
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
