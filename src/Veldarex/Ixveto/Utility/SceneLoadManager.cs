/*
 * Runs scene changes one at a time as a persistent singleton: a load fades out, optionally shows a
 * loading-screen object, loads the next scene in Single mode while reporting progress, and fades
 * back in. With autoOpen false it pauses after loading until OpenScene is called. Two observables
 * report when the scene is loaded and when it is fully opened.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Veldarex.Ixveto.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Veldarex.Ixveto.Utility
{
	public class SceneLoadManager : SingletonMonoBehaviour<SceneLoadManager>
	{
		[HideInInspector] public SceneParameter SceneParameter;

		/// <summary>
		/// Each screen name used in a load, other than None, needs an entry whose object has an
		/// ILoadingScreen component, or the lookup throws.
		/// </summary>
		[SerializeField] public Dictionary<LoadingScreenName, GameObject> LoadingScreenObjList = new Dictionary<LoadingScreenName, GameObject>();

		public enum LoadingScreenName
		{
			None = 0,
			Simple = 1,
			Paper = 2,
		}

		[HideInInspector] public FloatReactiveProperty SceneLoadProgress = new FloatReactiveProperty(0);
		public Scenes.Name CurrentSceneName { get; private set; }
		public bool IsRunning { get; private set; }

		private Subject<Unit> onSceneLoaded = new Subject<Unit>();
		public IObservable<Unit> OnSceneLoaded => onSceneLoaded;
		/// <summary>
		/// Set to autoOpen when a load starts and to true by OpenScene; as a ReactiveProperty it
		/// replays its current value, so an OpenScene call made before the wait begins still
		/// releases it.
		/// </summary>
		ReactiveProperty<bool> CanOpenScene = new ReactiveProperty<bool>(false);

		readonly Subject<Unit> onSceneOpenCompletedSubject = new Subject<Unit>();
		public IObservable<Unit> OnSceneOpenCompleted
		{
			get
			{
				// While loading, only the next completion signal is passed on; otherwise one value
				// is emitted at once instead of waiting.
				if (IsRunning)
				{
					return onSceneOpenCompletedSubject.FirstOrDefault();
				}
				return Observable.Return(Unit.Default);
			}
		}

		protected override void Init()
		{
			// Keeps the manager alive through the Single-mode loads it performs.
			DontDestroyOnLoad(gameObject);
		}

		public async UniTask<Unit> LoadScene(
			Scenes.Name nextSceneName,
			SceneParameter sceneParameter = null,
			bool autoOpen = true,
			LoadingScreenName loadingScreenName = LoadingScreenName.Simple,
			FadeManager.FadePattern fadeOutPattern = FadeManager.FadePattern.Normal,
			FadeManager.FadePattern fadeInPattern = FadeManager.FadePattern.Normal
			)
		{
			// A missing parameter defaults to one built from the scene being left.
			if (sceneParameter == null) sceneParameter = new DefaultSceneParameter(CurrentSceneName);
			// A call during a running load is dropped, not queued.
			if (IsRunning) return Unit.Default;
			await LoadSceneAsync(nextSceneName, sceneParameter, autoOpen, loadingScreenName, fadeOutPattern, fadeInPattern);
			return Unit.Default;
		}

		public void OpenScene()
		{
			CanOpenScene.Value = true;
		}

		private async UniTask<Unit> LoadSceneAsync(
			Scenes.Name nextSceneName,
			SceneParameter sceneParameter,
			bool autoOpen,
			LoadingScreenName loadingScreen = LoadingScreenName.Simple,
			FadeManager.FadePattern fadeOutPattern = FadeManager.FadePattern.Normal,
			FadeManager.FadePattern fadeInPattern = FadeManager.FadePattern.Normal
			)
		{
			IsRunning = true;
			SceneLoadProgress.Value = 0;
			CanOpenScene.Value = autoOpen;
			SceneParameter = sceneParameter;

			await SingletonMonoBehaviour<FadeManager>.Instance.FadeOut(0.5f, fadeOutPattern);

			// ロード画面を出す
			if (loadingScreen != LoadingScreenName.None)
			{
				EnableLoadScreen(loadingScreen);
				await SingletonMonoBehaviour<FadeManager>.Instance.FadeIn(0.5f, FadeManager.FadePattern.Normal);
			}

			// 不要アセット破棄
			UnloadUnusedResources().Forget();

			// Load and wait
			await SceneManager.LoadSceneAsync(nextSceneName.ToString(), LoadSceneMode.Single).ToUniTask(new Progress<float>(UpdateLoadProgress));
			CurrentSceneName = nextSceneName;
			onSceneLoaded.OnNext(Unit.Default);

			// FirstOrDefault completes on the first true value of CanOpenScene.
			if (!autoOpen) await CanOpenScene.FirstOrDefault(x => x).ToUniTask(useFirstValue: false);

			if (loadingScreen != LoadingScreenName.None)
			{
				// ロード画面を閉じる
				await SingletonMonoBehaviour<FadeManager>.Instance.FadeOut(0.5f, FadeManager.FadePattern.Normal);
				DisableLoadScreen(loadingScreen);
			}

			await SingletonMonoBehaviour<FadeManager>.Instance.FadeIn(0.5f, fadeInPattern);

			// Emitted before IsRunning clears, so subscribers taken during the load receive it.
			onSceneOpenCompletedSubject.OnNext(Unit.Default);
			IsRunning = false;
			return Unit.Default;
		}

		private void EnableLoadScreen(LoadingScreenName loadingScreenName)
		{
			// Initialize runs first so the screen has the manager before it becomes active.
			LoadingScreenObjList[loadingScreenName].GetComponent<ILoadingScreen>().Initialize(this);
			LoadingScreenObjList[loadingScreenName].SetActive(true);
		}

		private void DisableLoadScreen(LoadingScreenName loadingScreenName)
		{
			LoadingScreenObjList[loadingScreenName].SetActive(false);
		}

		private async UniTask<Unit> UnloadUnusedResources()
		{
			await Resources.UnloadUnusedAssets();
			System.GC.Collect();
			return Unit.Default;
		}

		private void UpdateLoadProgress(float x)
		{
			const float ADJUST_VALUE = 0.9f;
			// Rescales so a report of 0.9 reads as 1.0 and 0.45 as 0.5; reports above 0.9 give
			// more than 1.
			SceneLoadProgress.Value = x / ADJUST_VALUE;
		}
	}
}
