/*
 * Runs full-screen fades on one black image that survives scene loads. FadeOut and FadeIn both go
 * through StartFade, which kills any running tween, shows the image and starts either an alpha
 * tween or a horizontal scale wipe, keeping it in _tween. After its tween ends, FadeIn hides and
 * resets the image only if no newer fade has replaced that tween.
 */
#nullable enable
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// 画面全体のフェード（シーン切り替え等）。FadeOut で画面を覆い、FadeIn で覆いを外す
	/// </summary>
	public class FadeManager : SingletonMonoBehaviour<FadeManager>
	{
		public enum FadePattern
		{
			Normal,		// 黒の透明度を変える
			Left,		// 左からワイプ
		}

		// 画面全体を覆う黒い画像（全画面ストレッチ）
		[SerializeField] private Image FadeImage = null!;

		private Tween? _tween;

		protected override void Init()
		{
			DontDestroyOnLoad(gameObject);

			SetAlpha(0f);
			FadeImage.gameObject.SetActive(false);
		}

		/// <summary>
		/// 画面を覆う（暗転）
		/// </summary>
		public async UniTask<Unit> FadeOut(float duration, FadePattern pattern)
		{
			await StartFade(duration, pattern, true);
			return Unit.Default;
		}

		/// <summary>
		/// 覆いを外す（明転）
		/// </summary>
		public async UniTask<Unit> FadeIn(float duration, FadePattern pattern)
		{
			var tween = StartFade(duration, pattern, false);
			await tween;

			// 別のフェードに切り替わっていなければ覆いを片付ける
			if (_tween == tween)
			{
				_tween = null;
				SetAlpha(0f);
				var rect = FadeImage.rectTransform;
				rect.localScale = Vector3.one;
				rect.pivot = new Vector2(0.5f, 0.5f);
				FadeImage.gameObject.SetActive(false);
			}
			return Unit.Default;
		}

		// cover: true で覆う / false で覆いを外す
		private Tween StartFade(float duration, FadePattern pattern, bool cover)
		{
			// A Normal fade starts from whatever alpha the image has now, for example partly dark
			// after an interrupted FadeOut. A Left wipe instead resets its scale and pivot first.
			_tween?.Kill();
			FadeImage.gameObject.SetActive(true);
			var rect = FadeImage.rectTransform;

			Tween tween;
			switch (pattern)
			{
				case FadePattern.Left:
					// 覆う時は左端を基準に右へ伸ばし、外す時は右端を基準に縮めて左から画面を見せる
					SetAlpha(1f);
					rect.pivot = new Vector2(cover ? 0f : 1f, 0.5f);
					rect.localScale = new Vector3(cover ? 0f : 1f, 1f, 1f);
					tween = rect.DOScaleX(cover ? 1f : 0f, duration);
					break;
				case FadePattern.Normal:
				default:
					// Clears any scale left by an earlier Left wipe so the fade covers the whole
					// screen.
					rect.localScale = Vector3.one;
					tween = FadeImage.DOFade(cover ? 1f : 0f, duration);
					break;
			}
			_tween = tween;
			return tween;
		}

		private void SetAlpha(float alpha)
		{
			var color = FadeImage.color;
			color.a = alpha;
			FadeImage.color = color;
		}
	}
}
