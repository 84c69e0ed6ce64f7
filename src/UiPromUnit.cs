/*
 * Sets up one desk slot: Initialize hides every indicator, clears the three size slots, and then
 * fills in score, process icon and tired or fire state from Params. It ends by starting
 * LoadUnitGraphic without awaiting it. LoadUnitGraphic loads a Unit and a UIUnit prefab by master
 * id, uses the Unit collider's height to pick a slot, and instantiates the UIUnit there as
 * unitObj. JumpUnit needs unitObj, so it works only after that load has finished. The remaining
 * methods are DOTween animations awaited to completion. orgDetailBoxScale, captured in Initialize,
 * is the size ToOrgSizeDitailBox returns to.
 */
using System;
using UnityEngine;
using TMPro;
using UniRx;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.UI;
using static Unity.VisualScripting.UnityObjectUtility;

           
public class UiPromUnit : UiNodeBase
{
    /// <summary>
    /// ユニットを交代するボタン
    /// </summary>
    [SerializeField] public Button ChangeUnitButton;

    /// <summary>
    /// ユニットのスコア
    /// </summary>
    [SerializeField] public TextMeshProUGUI ScoreText;
    /// <summary>
    /// 机と椅子などのオブジェクト
    /// </summary>
    [SerializeField] private GameObject DeskChairObj;

    /// <summary>
    /// ユニットの表示範囲が小さいプレハブのスロット
    /// </summary>
    [SerializeField] private GameObject UnitPos_S;

    /// <summary>
    /// ユニットの表示範囲が中くらいのプレハブのスロット
    /// </summary>
    [SerializeField] private GameObject UnitPos_M;

    /// <summary>
    /// ユニットの表示範囲が大きいプレハブのスロット
    /// </summary>
    [SerializeField] private GameObject UnitPos_L;

    /// <summary>
    /// 制作状況によるモニターに表示されるアイコン
    /// </summary>
    [SerializeField] private Image ProcessIconImage;

    /// <summary>
    /// 炎上を示すアイコン
    /// </summary>
    [SerializeField] private GameObject FireObj;

    /// <summary>
    /// 疲労を示すアイコン
    /// </summary>
    [SerializeField] private GameObject TiredObj;

    /// <summary>
    /// ボックスになるオブジェクト
    /// </summary>
    [SerializeField] private GameObject BoxObj;

    /// <summary>
    /// ボックス画像
    /// </summary>
    [SerializeField] private Image BoxImage;

    /// <summary>
    /// 詳細ボックス
    /// </summary>
    [SerializeField] private GameObject DetailBoxObj;

    /// <summary>
    /// 生成したUIUnitのオブジェクト
    /// </summary>
    private GameObject unitObj;
    
    public Params NodeInfo { get; private set; }

	public async UniTask<Unit> Initialize(Params nodeInfo)
	{
		NodeInfo = nodeInfo;

		// The box's x scale is read again on every call, so calling Initialize while the box is
		// enlarged records the enlarged size as the original. With no box assigned it falls back
		// to 1.
		orgDetailBoxScale = DetailBoxObj.IsUnityNull() ? 1f : DetailBoxObj.transform.localScale.x;
        // Everything starts hidden so a reused node shows none of its previous unit's state.
        ScoreText.gameObject.SetActive(false);
        FireObj.SetActive(false);
        TiredObj.SetActive(false);
        BoxObj.SetActive(false);
        
        if( !ChangeUnitButton.IsUnityNull() )
            ChangeUnitButton.gameObject.SetActive(false);

        ProcessIconImage.enabled = false;

        //ユニット画像を削除
        foreach ( Transform spr in UnitPos_S.transform ) 
		{
			// Destroy takes effect at the end of the frame, so old graphics stay briefly alongside
			// one that is instantiated in the same frame.
			Destroy(spr.gameObject);
		}
        foreach ( Transform spr in UnitPos_M.transform ) 
		{
			Destroy(spr.gameObject);
		}
        foreach ( Transform spr in UnitPos_L.transform ) 
		{
			Destroy(spr.gameObject);
		}

		DeskChairObj.SetActive(NodeInfo.IsDeskActive);

        // With no desk, the node stays fully hidden, including the change button.
        if (!NodeInfo.IsDeskActive)
            return Unit.Default;

        if( !ChangeUnitButton.IsUnityNull() )
            ChangeUnitButton.gameObject.SetActive(true);

        // A desk with no unit entity shows only the desk and the change button, with no score, box
        // or graphic.
        if( !NodeInfo.MstUnitEntity.IsUnityNull() ) {
			ScoreText.color = this.textColorNormal;
    		ScoreText.gameObject.SetActive(true);
			BoxObj.SetActive(true);

			ProcessIconImage.enabled = true;

			ProcessIconImage.sprite = NodeInfo.ProcessIconImage;
            
            //疲労後
            if(NodeInfo.IsTired) {
                TiredObj.SetActive(true);
                ScoreText.text = Utility.IntWithComma(NodeInfo.Score);
                ScoreText.color = this.textColorTired;
            }
            //炎上後
            else if(NodeInfo.IsFired) {
			    FireObj.SetActive(true);
			    ScoreText.text = Utility.IntWithComma(NodeInfo.Score);
                ScoreText.color = this.textAfterFire;
            }
            else
			    ScoreText.text = Utility.IntWithComma(NodeInfo.Score);

			// This is not awaited, so Initialize returns before the graphic appears, and load
			// failures are only logged.
			LoadUnitGraphic(NodeInfo.MstUnitEntity.Id).Forget();
		}

        return Unit.Default;
	}

	/// <summary>
    /// UnitプレハブとUIUnitプレハブを読み込み、UIUnitのインスタンスを生成
    /// </summary>
    public async UniTask<Unit> LoadUnitGraphic(int mstUnitId)
    {
        //UnitとUIUnitのプレハブを取得する
        UniTask<GameObject> loadUnitTask = LoadResource(Const.RESOURCE_UNIT_DIR + "Unit_" + mstUnitId.ToString());
        UniTask<GameObject> loadUIUnitTask = LoadResource(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + mstUnitId.ToString());
        // Both loads run at the same time, and WhenAll resumes only when both have finished.
        var (unit, uiUnit) = await UniTask.WhenAll( loadUnitTask, loadUIUnitTask );

        // If either prefab is missing, nothing is instantiated and unitObj keeps its previous
        // value.
        if(unit.IsUnityNull() || uiUnit.IsUnityNull()){
            Debug.LogError("Couldn't Load Unit prefab or UIUnit prefab. MstUnitId:" + mstUnitId.ToString());
            return Unit.Default;
        }

        //ユニットの当たり判定を取得する
        var unitCollider = unit.GetComponent<BoxCollider2D>();
        // The collider is read from the loaded Unit prefab, not from an instance, and serves only
        // to measure its height.
        if(unitCollider.IsUnityNull())
        {
            Debug.LogError("Couldn't Load Collider2D fron Unit prefab. MstUnitId:" + mstUnitId.ToString());
            return Unit.Default;
        }

        //当たり判定によってユニットの表示スロットを変える
        var unitPosObj = UnitPos_S;
        // The comparisons use >=, so a height exactly equal to PR_UNIT_M_SIZE goes to the M slot.
        // Anything below it stays in S.
        if(unitCollider.size.y >= Const.PR_UNIT_L_SIZE) {
            unitPosObj = UnitPos_L;
        } else if (unitCollider.size.y >= Const.PR_UNIT_M_SIZE) {
            unitPosObj = UnitPos_M;
        }
            
        //UIUnitをインスタンス化
        unitObj = Instantiate(uiUnit, unitPosObj.transform);

        return Unit.Default;
    }

    public async UniTask<GameObject> LoadResource(string path)
    {
        var operation = Resources.LoadAsync<GameObject>(path);

        // The cast yields null when no asset exists at the path, which LoadUnitGraphic then
        // reports.
        return (GameObject)await operation;
    }

	/// <summary>
	/// 詳細UIのボックスを黄色くしてスケールアップする
	/// </summary>
	public async UniTask<Unit> ToBitBiggerDetailBox() 
	{
		BoxToYellow();

		// 1.4 is an absolute scale, not a factor of orgDetailBoxScale.
		return await ChangeDetailBoxScale(1.4f, 0.6f);
	}

	/// <summary>
	/// 詳細UIのボックスをスケールダウンして白くする
	/// </summary>
	public async UniTask<Unit> ToOrgSizeDitailBox() 
	{
		BoxToWhite();

		return await ChangeDetailBoxScale(orgDetailBoxScale, 0.6f);
	}

	/// <summary>
    /// DetailBoxのスケールを変更する関数
    /// </summary>
	public async UniTask<Unit> ChangeDetailBoxScale(float scaleTo, float duration)
    {
        // DOScale sets all three axes to scaleTo, and the await returns once the tween finishes.
        await DetailBoxObj.transform.DOScale(scaleTo, duration).GetAwaiter();

        return Unit.Default;
    }

    /// <summary>
    /// The text grows over 20% of duration and shrinks back over 50%, so the whole effect takes 0.7
    /// × duration. For example, with scale 1, scaleTo 1.5 and duration 1, it reaches 1.5 at 0.2 s
    /// and returns to 1 at 0.7 s.
    /// </summary>
    public async UniTask<Unit> PunchScoreNumText(float scaleTo, float duration)
    {
        //現在のスケールを取得
        var orgScale = ScoreText.transform.localScale.x;

        //スケールを一時変更
        await DOTween.Sequence()
            .Append(ScoreText.DOScale(orgScale * scaleTo, duration * 0.2f).SetEase(Ease.OutSine))
            .Append(ScoreText.DOScale(orgScale, duration * 0.5f).SetEase(Ease.InOutSine))
            .GetAwaiter();
        
        return Unit.Default;
    }

    public async UniTask<Unit> JumpUnit(float power, float duration)
    {
        // The end point is the current local position, so the unit hops once and lands where it
        // started. The peak is power × 50, so power 2 gives 100.
        await unitObj.transform.DOLocalJump(unitObj.transform.localPosition, power * 50, 1, duration).GetAwaiter();

        return Unit.Default;
    }

    /// <summary>
    /// The x scale is read before the icon is zeroed, so the pop returns to the icon's real size.
    /// The score turns to the fire colour straight away rather than after the tween.
    /// </summary>
    public async UniTask<Unit> PunchFireIcon(float scaleTo, float duration)
    {
        //スコアの色を炎上色に変更
        ScoreText.color = textAfterFire;

        //現在のスケールを取得
        var orgScale = FireObj.transform.localScale.x;
        //スケールを一旦0にする
        FireObj.transform.localScale = Vector3.zero;
        //アクティブにする
        FireObj.SetActive(true);

        await DOTween.Sequence()
            .Append(FireObj.transform.DOScale(orgScale * scaleTo, duration * 0.2f).SetEase(Ease.OutSine))
            .Append(FireObj.transform.DOScale(orgScale, duration * 0.5f).SetEase(Ease.InOutSine))
            .GetAwaiter();
        
        return Unit.Default;
    }

    //背景の色を変える関数
    //黄色
    public void BoxToYellow()
    {
        BoxImage.color = boxYellow;
    }

    //白
    public void BoxToWhite()
    {
        BoxImage.color = boxWhite;
    }
    
    Color textColorNormal  = new Color(40f / 255f, 66f / 255f,  106f / 255f);
    Color textColorTired  = new Color(99f / 255f, 142f / 255f,  174f / 255f);
    /// <summary>
    /// Both box colours share an alpha of 0.7, so switching between them changes only the tint.
    /// </summary>
    Color boxYellow  = new Color(1f, 0.9681045f,  0.7122642f, 0.7f);
    Color boxWhite  = new Color(1f, 1f,  1f, 0.7f);
    Color textAfterFire  = new Color(0.6f, 0.25f,  0f);

    /// <summary>
    /// 詳細ボックスの初期スケール
    /// </summary>
    private float orgDetailBoxScale = 1f;

    /// <summary>
    /// IsDeskActive decides whether anything is shown at all. A null MstUnitEntity leaves the desk
    /// empty.
    /// </summary>
    public class Params
    {
        public bool IsDeskActive;
        public MstUnitEntity MstUnitEntity;
        public Sprite ProcessIconImage;
        public int Score;
        public int ProcessId;
        public bool IsFired;
        public bool IsTired;
    }
}
