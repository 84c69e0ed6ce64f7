/*
 * Carries the scene the home scene was entered from and an opening-play flag, and always reports
 * that a loading screen is wanted.
 */
using Veldarex.Ixveto.Utility;
using Scenes = Veldarex.Ixveto.Utility.Scenes;

public class HomeSceneParameter : SceneParameter
{
    private readonly Scenes.Name _previousScene;
    public bool PlayOpenning { get; private set; }

    public HomeSceneParameter(Scenes.Name previousScene, bool playOpenning)
    {
        _previousScene = previousScene;
        PlayOpenning = playOpenning;
    }

    private readonly bool _withLoadingScreen = true;

    public override bool WithLoadingScreen
    {
        get { return _withLoadingScreen; }
    }

    public override Scenes.Name PreviousScene
    {
        get { return _previousScene; }
    }
}
