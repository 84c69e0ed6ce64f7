/*
 * Keeps a stack of UI layers created under this object, with the last entry as the top. AddLayer
 * can deactivate the layer below and cover the screen with a fade, then creates, initializes,
 * activates and shows the new layer. CloseLayers pops entries, tears them down, re-shows the
 * layers each one hid and reactivates the new top when it is interactive. HideAllLayer and
 * WakeFromHide hide and restore all visible layers as a group, tracked in a list that the close
 * path also checks.
 */
#nullable enable
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// UiLayer のスタックを管理する（シーン毎に1つ）。
	/// レイヤーはこのオブジェクトの子として生成し、一番上のレイヤーを操作対象とする。
	/// </summary>
	public class UiLayerManager : SingletonMonoBehaviour<UiLayerManager>
	{
		private const float FADE_DURATION = 0.15f;

		private class LayerEntry
		{
			public GameObject Obj = null!;
			public UiLayer Layer = null!;
			public bool Interactive;
			public bool Active;
			public bool Visible = true;
			/// <summary>
			/// Set as soon as the entry leaves the stack, so async steps still running for it can
			/// see this and stop.
			/// </summary>
			public bool Closed;
			public readonly List<LayerEntry> HiddenBelow = new List<LayerEntry>();  // 開いた時に非表示にした下のレイヤー
		}

		private readonly List<LayerEntry> _layers = new List<LayerEntry>();
		/// <summary>
		/// Layers hidden by HideAllLayer. A layer listed here is not re-shown when a layer above it
		/// closes, only by WakeFromHide.
		/// </summary>
		private readonly List<LayerEntry> _hiddenByHideAll = new List<LayerEntry>();

		public int CurrentUiLayerNum => _layers.Count;

		private LayerEntry? CurrentEntry => _layers.Count > 0 ? _layers[_layers.Count - 1] : null;

		/// <summary>
		/// 一番上のレイヤーの GameObject（無ければ null）
		/// </summary>
		public GameObject? GetCurrentLayer()
		{
			return CurrentEntry?.Obj;
		}

		/// <summary>
		/// レイヤーを一番上に追加する
		/// </summary>
		/// <param name="fade">true: 画面フェードで覆って切り替える（ホームから開く全画面メニュー等）</param>
		/// <param name="clearLayer">true: 開いている間、下のレイヤーを非表示にする（閉じると再表示）</param>
		/// <param name="backEnable">true: 下のレイヤーを操作可能なまま残す（確認ダイアログ等）/ false: 下を非アクティブにし、閉じた時に再アクティブ化する</param>
		/// <param name="interactive">true: 追加したレイヤーを操作可能にする / false: 表示のみ（非アクティブで表示）</param>
		public async UniTask<Unit> AddLayer(GameObject prefab, UiLayerParameter? param = null, bool fade = false, bool clearLayer = false, bool backEnable = true, bool interactive = true)
		{
			if (prefab == null)
			{
				Debug.LogError("UiLayerManager.AddLayer: prefab is null.");
				return Unit.Default;
			}

			var below = CurrentEntry;
			var deactivateBelow = !backEnable && below != null && below.Active;
			if (deactivateBelow)
			{
				below!.Active = false;
				await below.Layer.Deactivate();
			}

			var fadeManager = fade ? SingletonMonoBehaviour<FadeManager>.Instance : null;
			if (fadeManager != null)
			{
				await fadeManager.FadeOut(FADE_DURATION, FadeManager.FadePattern.Normal);
			}

			try
			{
				var obj = Instantiate(prefab, transform);
				var layer = obj.GetComponent<UiLayer>();
				if (layer == null)
				{
					Debug.LogError("UiLayerManager.AddLayer: prefab has no UiLayer. " + prefab.name);
					Destroy(obj);
					// The layer below may have been closed during the awaits above, and then it
					// stays inactive.
					if (deactivateBelow && !below!.Closed)
					{
						below.Active = true;
						await below.Layer.Activate();
					}
					return Unit.Default;
				}

				var entry = new LayerEntry
				{
					Obj = obj,
					Layer = layer,
					Interactive = interactive,
				};
				_layers.Add(entry);

				// The layer number passed is the layer's 1-based position, for example 3 when two
				// layers were already open.
				await layer.Initialize(this, _layers.Count, param!);
				// If the layer was closed during Initialize, the remaining steps are skipped. The
				// finally block still lifts the fade.
				if (entry.Closed) return Unit.Default;

				if (clearLayer)
				{
					// Walks a snapshot from the bottom up to the new entry and hides only layers
					// that are still visible. Layers that are already hidden stay recorded with
					// whichever layer hid them.
					foreach (var lower in _layers.ToArray())
					{
						if (lower == entry) break;
						if (!lower.Visible) continue;
						lower.Visible = false;
						entry.HiddenBelow.Add(lower);
						lower.Layer.ToInvisible().Forget();
					}
				}

				entry.Active = true;
				await layer.Activate();
				if (entry.Closed) return Unit.Default;
				// A non-interactive layer is still activated once and then deactivated, so its
				// Activate runs before it is shown.
				if (!interactive)
				{
					entry.Active = false;
					await layer.Deactivate();
				}

				await layer.ToVisible();
			}
			finally
			{
				// FadeIn is not awaited, so AddLayer returns while the cover is still lifting.
				if (fadeManager != null)
				{
					fadeManager.FadeIn(FADE_DURATION, FadeManager.FadePattern.Normal).Forget();
				}
			}
			return Unit.Default;
		}

		/// <summary>
		/// 一番上のレイヤーを閉じる
		/// </summary>
		/// <param name="backEnable">閉じる・キャンセル時は true、確定後などは false。どちらでも一番上に戻ったレイヤーは再アクティブ化（ActivateLogic を再実行して表示を更新）する</param>
		/// <param name="customLogic">true: 閉じるレイヤー自身の DeactivateLogic / ToInvisiblePreLogic を実行する / false: 実行せずに破棄する（初期化失敗時など）</param>
		public UniTask<Unit> CloseLayer(bool backEnable = true, bool customLogic = true)
		{
			return CloseLayers(1, customLogic);
		}

		/// <summary>
		/// 上から closeLayerNum 個のレイヤーをまとめて閉じる
		/// </summary>
		public UniTask<Unit> CloseLayer(int closeLayerNum, bool backEnable = true)
		{
			return CloseLayers(closeLayerNum, true);
		}

		private async UniTask<Unit> CloseLayers(int closeLayerNum, bool customLogic)
		{
			var closing = new List<LayerEntry>();
			// Pops at most closeLayerNum entries. A larger count empties the stack, and zero or a
			// negative count closes nothing but still reactivates the top.
			while (closing.Count < closeLayerNum && _layers.Count > 0)
			{
				var entry = _layers[_layers.Count - 1];
				_layers.RemoveAt(_layers.Count - 1);
				entry.Closed = true;
				_hiddenByHideAll.Remove(entry);
				closing.Add(entry);
			}

			foreach (var entry in closing)
			{
				if (entry.Obj == null) continue;

				if (customLogic)
				{
					if (entry.Active)
					{
						entry.Active = false;
						await entry.Layer.Deactivate();
					}
					// Obj is checked again because the awaited Deactivate may have destroyed it.
					if (entry.Visible && entry.Obj != null)
					{
						entry.Visible = false;
						await entry.Layer.ToInvisible();
					}
				}
				if (entry.Obj != null) Destroy(entry.Obj);
			}

			// 閉じたレイヤーが隠していたレイヤーを再表示
			foreach (var entry in closing)
			{
				foreach (var lower in entry.HiddenBelow)
				{
					// A lower layer is re-shown only if it is still open, still hidden and not
					// held hidden by HideAllLayer.
					if (lower.Closed || lower.Visible || _hiddenByHideAll.Contains(lower)) continue;
					lower.Visible = true;
					lower.Layer.ToVisible().Forget();
				}
			}

			var top = CurrentEntry;
			if (top != null && top.Interactive)
			{
				top.Active = true;
				await top.Layer.Activate();
			}
			return Unit.Default;
		}

		/// <summary>
		/// 全レイヤーを一時的に非表示にする（ガチャ演出中など）
		/// </summary>
		public async UniTask<Unit> HideAllLayer()
		{
			var tasks = new List<UniTask<Unit>>();
			foreach (var entry in _layers)
			{
				if (!entry.Visible) continue;
				entry.Visible = false;
				_hiddenByHideAll.Add(entry);
				tasks.Add(entry.Layer.ToInvisible());
			}
			await UniTask.WhenAll(tasks);
			return Unit.Default;
		}

		/// <summary>
		/// HideAllLayer で隠したレイヤーを再表示する
		/// </summary>
		public async UniTask<Unit> WakeFromHide()
		{
			var tasks = new List<UniTask<Unit>>();
			foreach (var entry in _hiddenByHideAll)
			{
				// A layer closed while hidden is skipped, and the list is cleared either way.
				if (entry.Closed) continue;
				entry.Visible = true;
				tasks.Add(entry.Layer.ToVisible());
			}
			_hiddenByHideAll.Clear();
			await UniTask.WhenAll(tasks);
			return Unit.Default;
		}
	}
}
