// Stand-in for the UnityEngine types that only the UniTask and UniRx sources name (3D physics, animation, WWW, asset bundles, GPU readback, web requests): type shapes only, nothing here runs in the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component { }

    public class Collision { }

    public class Joint2D : Behaviour { }

    public class RenderTexture : Texture { }

    public sealed class AnimationCurve { }

    public class Animator : Behaviour { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public struct Hash128 { }

    public class AssetBundle : Object { }

    public sealed class WWWForm
    {
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Always an empty array here, while Unity's WWWForm.data holds the encoded form fields.
        /// </summary>
        public byte[] data => new byte[0];
    }

    // There is no network in the stand-in: a request finishes at once with an error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        const string NoNetwork = "Network access is not available.";
        WWW() { }
        public WWW(string url, WWWForm form) { }
        public WWW(string url, byte[] postData) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { }
        public bool isDone => true;
        public float progress => 1f;
        public string error => NoNetwork;
        public string text => "";
        public byte[] bytes => new byte[0];
        public AssetBundle assetBundle => null;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public override bool keepWaiting => false;
        public void Dispose() { }
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW();
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW();
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW();
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW();
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        /// <summary>
        /// Both values are fixed at true, so every readback reads as finished and failed, whereas
        /// Unity's reflect the real request.
        /// </summary>
        public bool done => true;
        public bool hasError => true;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
