using Cysharp.Threading.Tasks.Triggers;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine.Profiling;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Veldarex.Ixveto.Utility
{
    public interface ILoadingScreen
    {
        void Initialize(SceneLoadManager sceneLoadManager);
    }
}
