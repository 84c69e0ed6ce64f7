// Stand-in for the UnityEngine types that only the UniTask and UniRx sources name (3D physics, animation, WWW, asset bundles, GPU readback, web requests): type shapes only, nothing here runs in the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
    }

    public class Joint2D : Behaviour { }

    public class RenderTexture : Texture { }

    public sealed class AnimationCurve { }

    public class Animator : Behaviour { }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; }
        public float normalizedTime { get; }
        public bool IsName(string name) => false;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong u0, u1;
        public Hash128(ulong u64_0, ulong u64_1) { u0 = u64_0; u1 = u64_1; }
        public bool Equals(Hash128 o) => u0 == o.u0 && u1 == o.u1;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u0, u1);
    }

    public class AssetBundle : Object { }

    public sealed class WWWForm
    {
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string>();
        public byte[] data => new byte[0];
    }

    // There is no network in the stand-in: a request finishes at once with an error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        const string NoNetwork = "Network access is not available.";
        public WWW(string url) { this.url = url; }
        public WWW(string url, WWWForm form) : this(url) { }
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }
        public string url { get; }
        public bool isDone => true;
        public float progress => 1f;
        public string error => NoNetwork;
        public string text => "";
        public byte[] bytes => new byte[0];
        public AssetBundle assetBundle => null;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public override bool keepWaiting => false;
        public void Dispose() { }
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        public bool done => true;
        public bool hasError => true;
        public void Update() { }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
