// Stand-in for UnityEngine (core module): ScriptableObject (data assets; CreateInstance runs Awake/OnEnable) and the serialization callback.
using System;
using Stubs;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = "";
            Engine.AwakeAsset(so);
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
