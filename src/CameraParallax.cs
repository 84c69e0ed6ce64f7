/*
 * Moves background layers by a fraction of how far the camera has moved since Initialize.
 * Initialize records the camera position and each layer's position as a baseline. From then on,
 * LateUpdate sets each layer to its baseline plus the camera's x and y displacement times its
 * Ratio, leaving z at the baseline. For example, with Ratio 0.5 and the camera moved 4 units
 * right, the layer sits 2 units right of its start. Until Initialize succeeds, nothing moves, and
 * calling it again rebases every layer.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

/// <summary>
/// 背景の多重スクロール。カメラの移動量に比率を掛けて各背景レイヤーを動かす
/// （比率 0: ワールドに固定 / 1: カメラと一緒に動く＝無限遠）
/// </summary>
public class CameraParallax : SingletonMonoBehaviour<CameraParallax>
{
    [Serializable]
    public class ParallaxLayer
    {
        public Transform Target;
        [Range(0f, 1f)] public float Ratio;
    }

    // 追従するカメラ（未指定なら Camera.main）
    [SerializeField] private Transform CameraTransform;
    [SerializeField] private List<ParallaxLayer> ParallaxLayers = new List<ParallaxLayer>();

    private Vector3 _cameraInitialPos;
    private readonly List<Vector3> _layerInitialPos = new List<Vector3>();
    private bool _initialized;

    /// <summary>
    /// 現在のカメラ位置と各レイヤーの位置を基準として記録し、追従を始める
    /// </summary>
    public async UniTask<UniRx.Unit> Initialize()
    {
        // The camera is left unset when none is assigned and no Camera.main exists. In that case
        // the method returns early with _initialized still false.
        if (CameraTransform == null && Camera.main != null)
        {
            CameraTransform = Camera.main.transform;
        }
        if (CameraTransform == null)
        {
            Debug.LogError("CameraParallax: camera not found.");
            return UniRx.Unit.Default;
        }

        _cameraInitialPos = CameraTransform.position;
        _layerInitialPos.Clear();
        foreach (var layer in ParallaxLayers)
        {
            // A null target still gets a zero entry, so baseline indexes stay aligned with
            // ParallaxLayers.
            _layerInitialPos.Add(layer.Target != null ? layer.Target.position : Vector3.zero);
        }
        _initialized = true;

        return UniRx.Unit.Default;
    }

    private void LateUpdate()
    {
        if (!_initialized || CameraTransform == null) return;

        var cameraMove = CameraTransform.position - _cameraInitialPos;
        // Layers added after Initialize have no baseline, so they stay still until it runs again.
        for (var i = 0; i < ParallaxLayers.Count && i < _layerInitialPos.Count; i++)
        {
            var layer = ParallaxLayers[i];
            if (layer.Target == null) continue;

            var pos = _layerInitialPos[i];
            pos.x += cameraMove.x * layer.Ratio;
            pos.y += cameraMove.y * layer.Ratio;
            layer.Target.position = pos;
        }
    }
}
