/*
 * Base type for data handed to the next scene: whether a loading screen is wanted and which scene
 * came before. DefaultSceneParameter fills only the previous scene.
 */
#nullable enable
namespace Veldarex.Ixveto.Utility
{
	public abstract class SceneParameter
	{
		/// 今回は未実装
		public abstract bool WithLoadingScreen { get; }

		/// 次のシーンが自分がロードする前提のとき、このシーンが何なのかを示す
		public abstract Scenes.Name PreviousScene { get; }
	}

	public class DefaultSceneParameter : SceneParameter
	{
		public DefaultSceneParameter(Scenes.Name previousScene)
		{
			_previousScene = previousScene;
		}

		private readonly bool _withLoadingScreen = false;
		private readonly Scenes.Name _previousScene;

		public override bool WithLoadingScreen => _withLoadingScreen;

		public override Scenes.Name PreviousScene => _previousScene;
	}
}
