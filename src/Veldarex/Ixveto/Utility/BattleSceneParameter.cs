/*
 * Carries the floor id, stage id, tutorial flag and previous scene into a battle scene load; a
 * loading screen is always requested because its backing field is fixed at true.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Veldarex.Ixveto.Utility
{
	public class BattleSceneParameter : SceneParameter
	{
		private readonly Scenes.Name _previousScene;
		public int FloorId { get; private set; }
		public int StageId { get; private set; }
		public bool WithTutorial { get; private set; }

		private readonly bool _withLoadingScreen = true;

		public BattleSceneParameter(Scenes.Name previousScene, int floorId, int stageId, bool withTutorial = false)
		{
			_previousScene = previousScene;
			FloorId = floorId;
			StageId = stageId;
			WithTutorial = withTutorial;
		}
		
		public override bool WithLoadingScreen => _withLoadingScreen;

		public override Scenes.Name PreviousScene => _previousScene;
	}
}
