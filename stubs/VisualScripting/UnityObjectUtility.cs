// Stand-in for Unity.VisualScripting.UnityObjectUtility (null checks that see destroyed Unity objects as null).
namespace Unity.VisualScripting
{
    public static class UnityObjectUtility
    {
        public static bool IsDestroyed(this UnityEngine.Object target) => !ReferenceEquals(target, null) && target == null;

        public static bool IsUnityNull(this object obj) => obj == null || obj is UnityEngine.Object o && o == null;
    }
}
