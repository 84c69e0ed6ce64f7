/*
 * Persistent singleton that switches background music. ChangeBgm stamps each call with a rising
 * sequence number, fades out the current track while loading the next clip, waits, then plays the
 * clip unless a newer call has taken over since. The master entry with id 1 stands for silence: it
 * starts as the current track, replaces unknown ids, is never played, and makes Fade do nothing.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	/// <summary>
	/// BGMを管理するマネージャー
	/// </summary>
	public class BgmManager : SingletonMonoBehaviour<BgmManager>
	{
		[SerializeField]
		private AudioSource AudioSource;

		[SerializeField]
		public MstBgmEntity CurrentBgmEntity { get; private set; }
		[SerializeField]
		public MstBgmEntity NextBgmEntity { get; private set; }

		/// <summary>
		/// Generation counter; each ChangeBgm call takes the next value and gives up at any
		/// checkpoint where the counter has moved on.
		/// </summary>
		private int FadeSeq = 0;

		private MasterDataManager MasterDataManager;

		private MstBgmEntity NoneBgmEntity;

		[SerializeField]
		private int TestBgmId;
		[SerializeField]
		private float TestFadeOutTime;
		[SerializeField]
		private int TestWaitTime;

		[SerializeField]
		private void TestPlayButton()
		{
			ChangeBgm(TestBgmId, TestFadeOutTime, TestWaitTime).Forget();
		}

		// （必要であれば）Awake からの遅延初期化はサブクラスで override
		protected override void Init()
		{
			// Keeps the playing source alive across scene changes.
			DontDestroyOnLoad(gameObject);

			MasterDataManager = MasterDataManager.Instance;
			NoneBgmEntity = MasterDataManager.MstBgm.GetEntityFromId(1);
			CurrentBgmEntity = NoneBgmEntity;
		}

		/// <summary>
		/// BGM変更
		/// </summary>
		public async UniTask<UniRx.Unit> ChangeBgm(int bgmId, float fadeOutTime = 0, float waitTime = 0)
		{
			// The increment comes before the same-track check, so even a request for the current
			// track cancels any change still in progress; the check compares against
			// CurrentBgmEntity, which is set only at the end, so requesting a track that is still
			// pending starts it over.
			int seq = ++FadeSeq;
			if (CurrentBgmEntity.Id == bgmId)
			{
				return UniRx.Unit.Default;
			}

			// Both delays are clamped to 10 seconds.
			if(fadeOutTime > 10)
			{
				fadeOutTime = 10;
			}

			if (waitTime > 10)
			{
				waitTime = 10;
			}

			NextBgmEntity = MasterDataManager.MstBgm.GetEntityFromId(bgmId);
			if(NextBgmEntity == null)
			{
				NextBgmEntity = NoneBgmEntity;
			}

			var task1 = Fade(fadeOutTime, 0);
			var task2 = LoadBgm(NextBgmEntity.FileName);

			//音楽の読み込みを待ってから
			var (_, audioClip) = await UniTask.WhenAll(task1, task2);

			// A missing clip ends the call without updating CurrentBgmEntity, leaving the source
			// faded.
			if (audioClip == null)
			{
				return UniRx.Unit.Default;
			}
			else if (seq != FadeSeq)
			{
				return UniRx.Unit.Default;
			}

			// Waits whole milliseconds rounded up, e.g. 1.5 seconds gives 1500; the false argument
			// lets the delay follow time scale.
			await UniTask.Delay(Mathf.CeilToInt(waitTime * 1000), false);
			if (seq != FadeSeq)
			{
				return UniRx.Unit.Default;
			}

			if (NextBgmEntity != NoneBgmEntity)
			{
				//音楽を変数に代入してBGM再生する
				AudioSource.clip = audioClip;
				// Restores full volume because the fade step left it at zero.
				AudioSource.volume = 1;
				AudioSource.Play();
			}

			if (seq != FadeSeq)
			{
				return UniRx.Unit.Default;
			}

			CurrentBgmEntity = NextBgmEntity;

			NextBgmEntity = null;

			return UniRx.Unit.Default;
		}
		public async UniTask<UniRx.Unit> Fade(float duration, float endValue = 0)
		{
			//音楽がかかってる場合のみ実行
			if (CurrentBgmEntity != NoneBgmEntity)
			{
				if (duration > 0)
				{
					// Only a positive duration tweens; zero or less sets the volume at once.
					await AudioSource.DOFade(endValue, duration);
				}
				else
				{
					AudioSource.volume = endValue;
				}
			}

			return UniRx.Unit.Default;
		}

		/// <summary>
		/// BGM読み込み
		/// </summary>
		private async UniTask<AudioClip> LoadBgm(string fileName)
		{
			// An empty file name produces a null clip, which ChangeBgm treats as nothing to play.
			if (fileName == "")
			{
				return null;
			}
			//Resources/Sounds/フォルダ内の"fileName"の音楽ファイルを取得
			return (AudioClip)await Resources.LoadAsync(Const.RESOURCE_BGM_DIR + fileName);
		}

		public void TestPlay()
		{
			ChangeBgm(TestBgmId, TestFadeOutTime, TestWaitTime).Forget();
		}
	}
}
