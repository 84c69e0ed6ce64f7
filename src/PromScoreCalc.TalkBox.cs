/*
 * Shows a talk-box comment looked up by key in the master data, then waits for its display to
 * finish, so the callers in Play can pace comments one after another.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;

public partial class PromScoreCalc
{
    #region メソッド
    #region ShowSerif
    public async UniTask<Unit> ShowSerif(string key)
    {
		var mstPromComment = SingletonMonoBehaviour<MasterDataManager>.Instance.MstPromScoreEvalComment
            .GetByKey(key);
        TalkScenarioModule.gameObject.SetActive(true);
        TalkScenarioModule.HideArrow();
        TalkScenarioModule.ShowTalkBox(true);
        await ApplyTextAndWait(mstPromComment.Text, mstPromComment.Name, mstPromComment.IconId);
        return Unit.Default;
    }

	protected virtual async UniTask<Unit> ApplyTextAndWait(string text, string characterName, int faceIconId)
	{
		// Apply's result is treated as seconds, so 1.5 becomes a 1500 ms wait before returning.
		await UniTask.Delay(
			Mathf.FloorToInt(
				(await TalkScenarioModule.Apply(text, characterName, faceIconId)) * 1000
			));
		return Unit.Default;
	}

	protected virtual void HideTalkBox(bool withArrow = true)
	{
		TalkScenarioModule.HideTalkBox(withArrow);
	}
    #endregion
    #endregion
}
