/*
 * Singleton kept alive across scene loads that loads talk-scenario master data from Resources by
 * file id. It caches each loaded asset and returns a list of TalkScenarioLocalized lines.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;

public class TalkScenarioLoader : SingletonMonoBehaviour<TalkScenarioLoader>
{
    private Dictionary<int, Object> _mstTalkScenario = new Dictionary<int, Object>();

    protected override void Init()
    {
        DontDestroyOnLoad(gameObject);
    }

    public List<TalkScenarioLocalized> GetTalkScenario(int scenarioFileId, int scenarioSceneId)
    {
        // Resources is read only on the first successful load for a file id. A missing asset is
        // logged and not cached, so a later call tries again.
        if (!_mstTalkScenario.ContainsKey(scenarioFileId))
        {
            var mstRecord = Resources.Load(Const.RESOURCE_MST_DIR + "TalkScenario/MstTalkScenario_" + scenarioFileId);
            if (mstRecord == null)
            {
                Debug.LogError("Could not find master data : TalkScenario/MstTalkScenario_" + scenarioFileId);
                return new List<TalkScenarioLocalized>();
            }
            else
            {
                _mstTalkScenario.Add(scenarioFileId, mstRecord);
            }
        }


        // The returned list is created anew on each call and has no entries.
        return new List<TalkScenarioLocalized>();
    }
}

/// <summary>
/// One dialogue line; TalkScenarioTester passes Quote, CharacterName and MstUnitId to the talk box.
/// </summary>
public class TalkScenarioLocalized
{
    public int Id;
    public int ScenarioSceneId;
    public string CharacterName;
    public int MstUnitId;
    public string Quote;
}
