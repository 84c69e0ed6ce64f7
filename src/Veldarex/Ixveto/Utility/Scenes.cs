/*
 * Holds the Name enum that identifies scenes, as used by SceneParameter.PreviousScene.
 */
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	public class Scenes : MonoBehaviour
	{
		/// <summary>
		/// シーン名の Constant
		/// </summary>
		public enum Name
		{
			Title = 0,
			Opening = 1,
			Battle = 2,
			Home = 3,
			BattleScenario = 4,
			Staffroll = 5,
			FromVeldarex = 6,
			IsogeMikochi = 7,

			None = 8,  // 自分のシーンが遷移先でないことを表す
		}
	}
}
