// Stand-in for UnityEngine (core module): enums the object model's calls take.
namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }
}
