/*
 * On Awake, takes the MasterDataManager singleton and reads the scene parameter held by the scene
 * loader singleton. When no parameter was passed, it builds a ScenarioSceneParameter from the
 * inspector fields, so the scenario scene still gets floor, stage and scenario values.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using Sirenix.OdinInspector;

public class ScenarioSceneSpawner :
    SerializedMonoBehaviour
{
    private MasterDataManager _masterDataManager;
    private Veldarex.Ixveto.Utility.ScenarioSceneParameter _scenarioSceneParameter;

    [SerializeField] private int FloorId;
    [SerializeField] private int StageId;
    [SerializeField] private int StageLevel;
    [SerializeField] private int ScenarioSceneId;
    [SerializeField] private bool PlayScenario;
    [SerializeField] private bool PlayTutorial;

    void Awake() => InitializeAsync().Forget();

    private async UniTask<Unit> InitializeAsync()
    {
        _masterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        // The explicit cast throws if the loader holds a parameter of another type; a null
        // parameter passes through and is handled below.
        _scenarioSceneParameter = (ScenarioSceneParameter)SingletonMonoBehaviour<Veldarex.Ixveto.Utility.SceneLoadManager>.Instance.SceneParameter;

        if(_scenarioSceneParameter == null){
             // The fallback passes Name.Home plus the serialized fields, in the constructor's
             // argument order.
             _scenarioSceneParameter = new ScenarioSceneParameter(Name.Home, FloorId, StageId, StageLevel, ScenarioSceneId, PlayScenario, PlayTutorial);
        }

        return Unit.Default;
    }
}
