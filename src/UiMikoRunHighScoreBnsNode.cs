/*
 * Row for one score bonus: Initialize stores the parameters, writes the score with comma grouping
 * and the ticket count, and picks which of two markers to show from the GotNow and Received flags.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.U2D;
using UniRx;
using Sirenix.OdinInspector;

using MyConst = Const;

/// <summary>
/// ランミコのハイスコアボーナスノード
/// </summary>
public class UiMikoRunHighScoreBnsNode : UiNodeBase
{
	/// <summary>
	/// 初期化パラメータ
	/// </summary>
	public class Params
	{
		public int Score = 0;
		public int TicketNum = 0;
		public bool GotNow = false;
		public bool Received = false;
	}
	public Params NodeInfo { get; private set; }

	#region View

	[SerializeField]
	private TextMeshProUGUI ScoreText;
	[SerializeField]
	private TextMeshProUGUI TicketNumText;

	
	[SerializeField]
	private GameObject GetTextObj;
	[SerializeField]
	private GameObject ReceivedMaskObj;

	#endregion

	public async UniTask<Unit> Initialize( Params nodeInfo )
	{
		NodeInfo = nodeInfo;

		GetTextObj.SetActive( NodeInfo.GotNow );
		// GotNow wins over Received: a bonus flagged both shows only the get text, and the mask
		// appears only when Received is set without GotNow.
		ReceivedMaskObj.SetActive( !NodeInfo.GotNow && NodeInfo.Received );

		ScoreText.text = Utility.IntWithComma( NodeInfo.Score );
		TicketNumText.text = NodeInfo.TicketNum.ToString();

		return Unit.Default;
	}

    public async UniTask<Unit> UpdateColor( bool enable )
    {
        return Unit.Default;
    }

}
