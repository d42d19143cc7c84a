using System;
using System.Reflection;

/// <summary>Reads a component's field, private ones included, to see what the game stored there.</summary>
public static class FieldReader
{
    public static T Get<T>(this object target, string field)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
                return (T)info.GetValue(target);
        }
        throw new ArgumentException(target.GetType().Name + " has no field " + field);
    }
}
