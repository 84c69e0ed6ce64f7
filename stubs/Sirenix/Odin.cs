// Stand-in for Odin Inspector (Sirenix): SerializedMonoBehaviour / SerializedScriptableObject, TableColumnWidth, IsNullOrWhitespace, OdinSerialize.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Empty here, so fields get only Unity's own serialization, unlike Odin, which also serializes
    /// what Unity cannot.
    /// </summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }

    public abstract class SerializedScriptableObject : ScriptableObject { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class TableColumnWidthAttribute : Attribute
    {
        public int Width;
        public TableColumnWidthAttribute(int width) { Width = width; }
    }
}

namespace Sirenix.Utilities
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string str) => string.IsNullOrWhiteSpace(str);
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class OdinSerializeAttribute : Attribute { }
}
