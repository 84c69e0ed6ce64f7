/*
 * Gives each registered unit its own child AudioSource for voice lines, keyed by an integer id
 * that RegisterUnit returns and Play takes back. During battle, Update sets each player's stereo
 * pan and volume from two things: the unit's horizontal offset from the camera, and the camera's
 * orthographic size relative to its initial size. It then destroys players whose unit is gone and
 * whose clip has finished. InitializeAsync must run first because it creates the player table and
 * caches the camera values that Update reads.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using GameModels.Unit;
using Unity.VisualScripting;
using UniRx;
using UnityEngine;

public class UnitVoiceManager : SingletonMonoBehaviour<UnitVoiceManager>
{
    [SerializeField]
    public GameObject VoicePlayerChildPrefab;

    /// <summary>
    /// GetNextSeq pre-increments this, so the first id handed out is 1 and ids are not reused.
    /// </summary>
    private int _seqId = 0;
    private Dictionary<int, VoicePlayerChild> VoicePlayers;
    private UsrSaveData SaveData;
    private CameraControl CameraControl;
    private BattleSceneManager BattleSceneManager;
    private Camera _cameraComponent;

    // For spatial audio parameters
    private const float MAX_DEST_ON_DEF_ZOOM = 8f;
    private const float MAX_PAN = 0.8f;
    private const float MAX_VOL_DIFF_BY_PAN = 0.2f;
    private const float MAX_VOL_DIFF_BY_SIZE = 0.6f;
    private const float PAN_ADJUSTMENT = -0.2f;
    private float _maxZoomInRatio;
    private float _maxZoomOutRatio;
    private float _initialCameraSize;

    public bool Initialized { get; private set; } = false;

    protected override void Init()
    {
        InitializeAsync().Forget();
    }

    /// <summary>
    /// Completes without awaiting anything, so Initialized is set within the call that Init starts.
    /// </summary>
    public async UniTask<UniRx.Unit> InitializeAsync()
    {
        VoicePlayers = new Dictionary<int, VoicePlayerChild>();

        CameraControl = CameraControl.Instance;
        BattleSceneManager = BattleSceneManager.Instance;
        _cameraComponent = CameraControl.GetCameraComponent();
        _maxZoomInRatio = CameraControl.maxZoomInRatio;
        _maxZoomOutRatio = CameraControl.maxZoomOutRatio;
        _initialCameraSize = CameraControl.InitialCameraSize();

        Initialized = true;

        return UniRx.Unit.Default;
    }

    /// <summary>
    /// InitializeAsync must have created the table first.
    /// </summary>
    public async UniTask<int> RegisterUnit(UnitCore unitCore)
    {
        int seq = GetNextSeq();
        GameObject voicePlayerChildGO = Instantiate(VoicePlayerChildPrefab, transform);
        VoicePlayerChild voicePlayerChild = voicePlayerChildGO.GetComponent<VoicePlayerChild>();

        voicePlayerChild.UnitCore = unitCore;

        VoicePlayers.Add(seq, voicePlayerChild);

        return seq;
    }

    private int GetNextSeq()
    {
        return ++_seqId;
    }

    public void Play(int seq, AudioClip audioClip)
    {
        // Unknown or already removed ids are ignored, as are null or destroyed clips.
        if (!VoicePlayers.ContainsKey(seq)) return;
        if (audioClip.IsUnityNull()) return;
        // Stopping first means a new line cuts off whatever this unit was still saying.
        VoicePlayers[seq].AudioSource.Stop();
        VoicePlayers[seq].AudioSource.clip = audioClip;
        VoicePlayers[seq].AudioSource.Play();
    }

    void Update()
    {
        if (!Initialized) return;
        if (!BattleSceneManager.IsInBattle) return;

        // Removals are collected and done after the loop because removing from the dictionary
        // while enumerating it would throw.
        List<int> removeSeqs = new List<int>();

        foreach (var item in VoicePlayers)
        {
            // A player outlives its unit until its last clip ends, so a line spoken as the unit
            // dies is not cut short.
            if (!item.Value.AudioSource.isPlaying && item.Value.UnitCore.IsDestroyed())
                removeSeqs.Add(item.Key);

            // 座標関係の計算。
            if (!item.Value.UnitCore.IsDestroyed())
            {
                // カメラの中心からステレオパンを計算する。左が-1、右が1。
                float distance = item.Value.UnitCore.transform.position.x - _cameraComponent.gameObject.transform.position.x;
                // カメラの現在のズーム率を割り出す
                float zoomRatio = Utility.Devide(_cameraComponent.orthographicSize, _initialCameraSize);
                float pan = Utility.Devide(distance, MAX_DEST_ON_DEF_ZOOM * zoomRatio);
                // ステレオパンは-1から1に変わるため、クランプする
                pan = Mathf.Clamp(pan, -MAX_PAN, MAX_PAN);
                // After clamping to ±0.8, the shift moves the whole range to -1.0 through 0.6.
                pan += PAN_ADJUSTMENT;

                // パンによって、左右のスピーカー出力のよって音量を調整する。
                // なお、カメラのズーム率に合わせて、パンによる音量調整は弱くする。以下はその逆比計算。
                float volByPan = 1f - MAX_VOL_DIFF_BY_PAN * zoomRatio * Utility.Devide(Mathf.Abs(pan), MAX_PAN);

                // カメラのズーム率に合わせて、音量を調整する。
                float volRatioDiff = _maxZoomOutRatio - _maxZoomInRatio;
                float ratio = Utility.Devide(zoomRatio - _maxZoomInRatio, volRatioDiff);
                // A ratio of 0 gives 1 and a ratio of 1 gives 0.4, so voices grow quieter as the
                // ratio approaches the zoom-out limit.
                float volBySize = 1f - MAX_VOL_DIFF_BY_SIZE * ratio;

                float volume = volByPan * volBySize;

                item.Value.AudioSource.panStereo = pan;
                item.Value.AudioSource.volume = volume;
            }
        }

        foreach (var seq in removeSeqs)
        {
            Deregister(seq);
        }
    }

    private void Deregister(int seq)
    {
        if (!VoicePlayers.ContainsKey(seq)) return;
        GameObject.Destroy(VoicePlayers[seq].gameObject);
        VoicePlayers.Remove(seq);
    }
}
