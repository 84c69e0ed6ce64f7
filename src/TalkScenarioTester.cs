/*
 * Plays a talk scenario on its own. On Start it fetches the lines for the configured file and
 * scene, spawns the talk box prefab and skips ahead to the first line whose Id reaches ScenarioId.
 * After that it advances one line per tap on the screen button. currentSeq is the shared cursor
 * into talkScenarioList: Initialize sets it and Next advances it.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Veldarex.Ixveto.Utility;

public class TalkScenarioTester : MonoBehaviour
{
    [SerializeField] private bool StartScenarioOnPlay = true;
    [SerializeField] private int ScenarioFileId;
    [SerializeField] private int ScenarioSceneId;
    [SerializeField] private int ScenarioId;
    [SerializeField] private GameObject TalkScenarioPrefab;
    private TalkScenarioModule _talkScenarioModule;
    private List<TalkScenarioLocalized> talkScenarioList;

    private int currentSeq;

    void Start() => Initialize().Forget();

    private async UniTask<Unit> Initialize()
    {
        // Both calls must finish before the list and the module are used below.
        await UniTask.WhenAll(
            GetScenarioAsync(ScenarioFileId, ScenarioSceneId),
            InstantiateTalkScenarioLoader()
        );

        // Counts the entries before the first one with Id >= ScenarioId. For Ids 1, 2, 4, 5 and
        // ScenarioId 3, currentSeq becomes 2, so Id 4 is shown first. If no Id reaches ScenarioId,
        // currentSeq equals the count and Next reports the end.
        foreach (var item in talkScenarioList)
        {
            if (item.Id >= ScenarioId)
            {
                break;
            }
            currentSeq++;
        }

        _talkScenarioModule.screenButton.onClick.AddListener(talkBoxClicked);

        if (StartScenarioOnPlay) Next().Forget();

        return Unit.Default;
    }

    private async UniTask<Unit> GetScenarioAsync(int scenarioFileId, int scenarioSceneId)
    {
        talkScenarioList = TalkScenarioLoader.Instance.GetTalkScenario(scenarioFileId, scenarioSceneId);
        Debug.Log(talkScenarioList.Count);
        return Unit.Default;
    }
    private async UniTask<Unit> InstantiateTalkScenarioLoader()
    {
        _talkScenarioModule = Instantiate(TalkScenarioPrefab).GetComponent<TalkScenarioModule>();
        // The spawned box is active only while this component is enabled.
        _talkScenarioModule.gameObject.SetActive(this.enabled);

        _talkScenarioModule.Clear();
        return Unit.Default;
    }

    void talkBoxClicked()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap, 1f);
        Next().Forget();
    }

    private async UniTask<Unit> Next()
    {
        Debug.Log(currentSeq);
        // Past the last line, each further tap only logs.
        if (currentSeq >= talkScenarioList.Count)
        {
            Debug.Log("EndOfScenario");
            return Unit.Default;
        }
        await _talkScenarioModule.Apply(
            talkScenarioList[currentSeq].Quote,
            talkScenarioList[currentSeq].CharacterName,
            talkScenarioList[currentSeq].MstUnitId
            );

        // The cursor moves only after Apply returns, that is, once the typing tween has started.
        currentSeq++;
        return Unit.Default;
    }
}
