/*
 * Subscribes to the loader's progress stream, but the handler ignores every value, so this screen
 * shows no progress at all.
 */
using UniRx;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// デフォルトのシーン読み込み画面
	/// </summary>
	public class DefaultLoadingScreen : MonoBehaviour, ILoadingScreen
	{
		private SceneLoadManager SceneLoadManager;

		public void Initialize(SceneLoadManager sceneLoadManager)
		{
			SceneLoadManager = sceneLoadManager;
			SceneLoadManager.SceneLoadProgress.AsObservable().Subscribe(UpdateLoadProgress);
		}

		/// <summary>
		/// 進捗の更新
		/// </summary>
		private void UpdateLoadProgress(float progress)
		{}
	}
}
