/*
 * Plays sound effects through one AudioSource on a GameObject that survives scene loads. Init
 * caches the AudioSource, so either Play overload works only after Init has run. Callers pass a
 * clip directly or a RegularSE key, which is looked up in RegularUISounds. A missing key or a null
 * clip is logged and nothing plays.
 */
#nullable enable
using System.Collections.Generic;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	// シーンをまたいだ SE に使う
	public class SEManager : SingletonMonoBehaviour<SEManager>
	{
		public enum RegularSE
		{
			// OK/No Button
			Tap = 1,           // #01
			Close = 2,         // #47

			// ポップアップ SE
			Information = 3,   // #02
			Notice = 4,        // #03
			OK = 5,            // #04
			OK2 = 6,           // #16
			Question = 7,      // #21
			Warning = 8,       // #26

			// リザルト画面など
			KnockOutBlue = 9,  // #13

			// ギャチャ
			Poka = 10,         // #11

			// Battle SE
			Buff = 11,         // #43
			Heal = 12,         // #09
			/// <summary>
			/// No member uses value 13, so the values are not contiguous.
			/// </summary>
			HitHard = 14,      // #37
			HitWeak = 15,      // #12
			HitGuard = 16,     // #10
			KnockOutRed = 17,  // #17
			HitNormal_1 = 18,  // #176
			HitNormal_2 = 19,  // #184
		}

		/// <summary>
		/// Keys are meant to be filled in the inspector. The enum overload of Play logs an error
		/// for any key absent here or mapped to null.
		/// </summary>
		[SerializeField] public Dictionary<RegularSE, AudioClip> RegularUISounds = new Dictionary<RegularSE, AudioClip>();

		private AudioSource AudioSource;

		protected override void Init()
		{
			DontDestroyOnLoad(gameObject);
			AudioSource = GetComponent<AudioSource>();
		}

		public void Play(AudioClip clip, float volume = 1)
		{
			// A null clip is skipped without a log, unlike the enum overload.
			if (clip == null) return;
			// PlayOneShot lets overlapping effects share the one source without cutting each other
			// off.
			AudioSource.PlayOneShot(clip, volume);
		}

		public void Play(RegularSE pattern, float volume = 1)
		{
			if(!RegularUISounds.ContainsKey(pattern))
			{
				Debug.LogError("Unknown RegularSE has requested. Key not found in dictionary: " + pattern.ToString());
				return;
			}
			// This covers a key that is present but has no clip assigned.
			if(RegularUISounds[pattern]==null)
			{
				Debug.LogError("RegularSE in dictionary was null: " + pattern.ToString());
				return;
			}

			AudioSource.PlayOneShot(RegularUISounds[pattern], volume);
		}

		/// <summary>
		/// This exposes the cached source's mixer group, so other audio can be routed through the
		/// same group.
		/// </summary>
		public UnityEngine.Audio.AudioMixerGroup GetSeMixerGroup() => AudioSource.outputAudioMixerGroup;
	}
}
