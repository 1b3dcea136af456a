/*
 * Engine stand-in (UnityEngine): an animator with named states on one layer, each playing one
 * clip, and no transitions. It keeps the current state and the time spent in it; clips only have
 * a name and a length, and animate nothing.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>Time in the state divided by its clip's length.</summary>
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();

        private List<(int full, int shortName, AnimationClip clip)> states = new List<(int, int, AnimationClip)>();
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private int current = -1;
        private float timeInState;

        public float speed { get; set; } = 1f;

        /// <summary>Equal names give equal ids, and no name gives 0.</summary>
        public static int StringToHash(string name)
        {
            if (!hashes.TryGetValue(name, out int id)) hashes[name] = id = hashes.Count + 1;
            return id;
        }

        /// <summary>Stand-in only: adds a state of the base layer; the first one added is the default state.</summary>
        public void AddState(string name, AnimationClip clip)
        {
            states.Add((StringToHash("Base Layer." + name), StringToHash(name), clip));
            if (current < 0) current = 0;
        }

        private int Find(int hash) => states.FindIndex(s => s.full == hash || s.shortName == hash);

        public bool HasState(int layerIndex, int stateID) => Find(stateID) >= 0;

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            int i = Find(stateNameHash);
            if (i < 0) return;
            current = i;
            timeInState = normalizedTime * states[i].clip.length;
        }

        public void Update(float deltaTime) => timeInState += deltaTime * speed;

        /// <summary>Back to the default state at time 0, with the parameters cleared.</summary>
        public void Rebind()
        {
            current = states.Count > 0 ? 0 : -1;
            timeInState = 0f;
            parameters.Clear();
        }

        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool IsInTransition(int layerIndex) => false;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            current < 0 ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = states[current].clip } };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (current < 0) return default;
            float length = states[current].clip.length;
            return new AnimatorStateInfo { length = length, normalizedTime = timeInState / length };
        }

        internal override Component Clone()
        {
            var copy = (Animator)base.Clone();
            copy.states = new List<(int, int, AnimationClip)>(states);
            copy.parameters = new Dictionary<string, object>(parameters);
            return copy;
        }
    }
}
