/*
 * Audio entry with a start time and a flag recording whether it already played.
 */
using UnityEngine;

namespace GameModels.Unit
{
	public class AudioOnTimerClass : AudioClassBase
	{
		public float StartTiming;
		public bool alreadyPlayed;
	}
}
