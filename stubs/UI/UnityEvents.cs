// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (not copied by Instantiate, as in Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls;
        List<UnityAction> Calls => calls ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Calls.Add(call);

        public void Invoke()
        {
            foreach (var call in Calls.ToArray()) call();
        }
    }
}
