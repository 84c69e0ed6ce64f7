/*
 * Carries a floor, stage, level and scenario id, plus flags for playing the scenario and a
 * tutorial, into the next scene. The constructor sets every value once. WithLoadingScreen is
 * always true, where DefaultSceneParameter reports false.
 */
#nullable enable
namespace Veldarex.Ixveto.Utility
{
	public class ScenarioSceneParameter : SceneParameter
	{
		public int FloorId { get; private set; }
		public int StageId { get; private set; }
		public int StageLevel { get; private set; }
		public int ScenarioSceneId { get; private set; }
		public bool PlayScenario { get; private set; }
		public bool WithTutorial { get; private set; }
		private readonly bool _withLoadingScreen = true;
		private readonly Scenes.Name _previousScene;

		public ScenarioSceneParameter(Scenes.Name previousScene, int floorId, int stageId, int stageLevel, int scenarioSceneId, bool playScenario, bool withTutorial)
		{
			_previousScene = previousScene;
			FloorId = floorId;
			StageId = stageId;
			StageLevel = stageLevel;
			ScenarioSceneId = scenarioSceneId;
			PlayScenario = playScenario;
			WithTutorial = withTutorial;
		}

		public override bool WithLoadingScreen => _withLoadingScreen;

		public override Scenes.Name PreviousScene => _previousScene;
	}
}
