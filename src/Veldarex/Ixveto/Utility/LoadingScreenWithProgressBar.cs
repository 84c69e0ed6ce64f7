/*
 * Loading screen that mirrors scene-load progress on a bar, only ever moving it forward, so a
 * lower value reported later never pulls it back.
 */
using UniRx;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// プログレスバー付きのシーン読み込み画面
	/// </summary>
	public class LoadingScreenWithProgressBar : MonoBehaviour, ILoadingScreen
	{
		[SerializeField]
		private ProgressBarPro ProgressBarPro;

		private SceneLoadManager SceneLoadManager;

		public void Initialize(SceneLoadManager sceneLoadManager)
		{
			// Resetting before subscribing matters because the forward-only rule would otherwise
			// block updates below a previous load's value.
			ProgressBarPro.Value = 0;

			SceneLoadManager = sceneLoadManager;
			SceneLoadManager.SceneLoadProgress.AsObservable().Subscribe(UpdateLoadProgress);
		}

		/// <summary>
		/// 進捗の更新
		/// </summary>
		private void UpdateLoadProgress(float progress)
		{
			//戻る方では更新しない
			if (progress > ProgressBarPro.Value)
			{
				// Example: updates of 0.4, 0.3 and 0.6 leave the bar at 0.4 and then 0.6.
				ProgressBarPro.Value = progress;
			}
		}
	}
}
