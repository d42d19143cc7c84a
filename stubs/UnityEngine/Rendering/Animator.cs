// Stand-in for UnityEngine (animation module): Animator keeps its parameters, the triggers set and a current state name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { UnscaledTime }

    public class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode;
        [NonSerialized] Dictionary<string, object> parameters;
        [NonSerialized] List<string> triggersSet;
        [NonSerialized] string state;

        Dictionary<string, object> Params => parameters ??= new Dictionary<string, object>();
        internal List<string> TriggersSet => triggersSet ??= new List<string>();

        public void SetTrigger(string name) { Params[name] = true; TriggersSet.Add(name); }
        public void ResetTrigger(string name) => Params[name] = false;
        public void SetInteger(string name, int value) => Params[name] = value;
        public int GetInteger(string name) => Params.TryGetValue(name, out var v) && v is int i ? i : 0;

        // No state machine runs here: Play (called by the host) names the current state.
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        public bool IsName(string name) => state == name;
    }
}
