/*
 * Gives a UiLayer a sideways slide when shown and hidden, and leaves the behaviour to hooks in
 * subclasses. Initialize records the resting position, and Activate and Deactivate pass straight
 * to their hooks. ToVisible and ToInvisible run a slide, then run the post hook or deactivate the
 * object only if no newer slide has started. _slideSeq counts slides so that an older slide, and
 * the call waiting on it, stop once a newer one begins.
 */
#nullable enable
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// 表示・非表示の時に横へスライドする UiLayer。
	/// 各レイヤーは ～Logic のフックだけを実装する。
	/// </summary>
	public abstract class UiLayerWithSlide : UiLayer
	{
		// スライド量（右からスライドイン、右へスライドアウト）
		private const float SLIDE_DISTANCE = 160f;
		private const float SLIDE_DURATION = 0.15f;

		private Vector3 _basePosition;
		private int _slideSeq;

		public override async UniTask<Unit> Initialize(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter data)
		{
			_basePosition = transform.localPosition;
			await InitializePostLogic(uiLayerManager, layerNum, data);
			return Unit.Default;
		}

		public override async UniTask<Unit> Activate()
		{
			await ActivateLogic();
			return Unit.Default;
		}

		public override async UniTask<Unit> Deactivate()
		{
			await DeactivateLogic();
			return Unit.Default;
		}

		public override async UniTask<Unit> ToVisible()
		{
			gameObject.SetActive(true);
			// Predicts the number Slide is about to take, for example 5 when the last slide was 4.
			// Any other value afterwards means another slide started.
			var seq = _slideSeq + 1;
			await Slide(SLIDE_DISTANCE, 0f);
			if (this == null || seq != _slideSeq) return Unit.Default; // 表示し終える前に閉じられた
			await ToVisiblePostLogic();
			return Unit.Default;
		}

		public override async UniTask<Unit> ToInvisible()
		{
			await ToInvisiblePreLogic();
			var seq = _slideSeq + 1;
			await Slide(0f, SLIDE_DISTANCE);
			if (this == null || seq != _slideSeq) return Unit.Default; // 隠し終える前に再表示された
			gameObject.SetActive(false);
			return Unit.Default;
		}

		// 初期化（パラメータの受け取り、ボタンの登録など）
		public abstract UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam);

		// 操作可能になる時（表示内容の更新、ボタン有効化）。上のレイヤーが閉じた時にも呼ばれる
		public virtual UniTask<Unit> ActivateLogic()
		{
			return UniTask.FromResult(Unit.Default);
		}

		// 操作不可になる時（ボタン無効化）。閉じる時にも呼ばれる
		public virtual UniTask<Unit> DeactivateLogic()
		{
			return UniTask.FromResult(Unit.Default);
		}

		// 表示し終えた後
		public virtual UniTask<Unit> ToVisiblePostLogic()
		{
			return UniTask.FromResult(Unit.Default);
		}

		// 非表示にする前
		public virtual UniTask<Unit> ToInvisiblePreLogic()
		{
			return UniTask.FromResult(Unit.Default);
		}

		// ポーズ中（timeScale = 0）でも止まらないよう、unscaled の時間で動かす
		private async UniTask Slide(float fromOffset, float toOffset)
		{
			var seq = ++_slideSeq;
			var elapsed = 0f;
			while (elapsed < SLIDE_DURATION)
			{
				// Example: 0.075 s into a slide from 160 to 0, the offset is 80.
				SetSlideOffset(Mathf.Lerp(fromOffset, toOffset, elapsed / SLIDE_DURATION));
				await UniTask.Yield();
				// A newer slide or a destroyed object ends this loop without snapping to the final
				// offset.
				if (this == null || seq != _slideSeq) return;
				elapsed += Time.unscaledDeltaTime;
			}
			SetSlideOffset(toOffset);
		}

		private void SetSlideOffset(float offsetX)
		{
			// Only x moves; y and z stay at the position recorded in Initialize.
			transform.localPosition = new Vector3(_basePosition.x + offsetX, _basePosition.y, _basePosition.z);
		}
	}
}
