using Veldarex.Ixveto.Rpg;
using UnityEngine;

namespace Unit
{
	public class AudioOnTimerClass : AudioClassBase
	{
		public float StartTiming;
		public bool alreadyPlayed;
	}
}
