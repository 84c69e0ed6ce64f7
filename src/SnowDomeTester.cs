/*
 * Preview screen for unit animations and the snow dome's seasonal skins. Start wires the buttons
 * and fires Initialize, which loads one UI unit prefab per id in MstUnitIds, keeps each one
 * inactive under UnitContainerObj, and records each id's master entity at the same list position.
 * UnitSkeletonAnimation is set only after loading, and the unit buttons check it, so they do
 * nothing until then; the season buttons touch only SnowDomeAnim and work at once. Next and Prev
 * swap the active unit and also switch the dome to that unit's season.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SnowDomeTester : MonoBehaviour
{

    /// <summary>
    /// Skeleton of the unit currently shown; null until Initialize finishes.
    /// </summary>
    private SkeletonGraphic UnitSkeletonAnimation;

    public SkeletonGraphic SnowDomeAnim;

    [SerializeField] public GameObject UnitContainerObj;

    [SerializeField] public List<int> MstUnitIds;

    /// <summary>
    /// Units and UnitEntities are filled in step, so the same index gives a unit's object and its
    /// master data.
    /// </summary>
    private List<GameObject> Units;

    private List<MstUnitEntity> UnitEntities; 

    public Button NextButton;


    public Button PrevButton;
    public Button StandbyButton;

    public Button WalkButton;

    public Button KnockbackButton;

    public Button AttackButton;


    public Button FallButton;

    public Button WinterButton;

    public Button SummerButton;
    public Button SpringButton;
    public enum CommonAnims
    {
        Standby,
        Walk,
        Knockback,
        Attack
    }


    /// <summary>
    /// Index of the shown unit; it must be a valid index into MstUnitIds when Initialize runs.
    /// </summary>
    public int unitIndex = 0;


    private MasterDataManager MasterDataManager;

    void Start()
    {
        NextButton.onClick.AddListener(Next);
        PrevButton.onClick.AddListener(Prev);

        StandbyButton.onClick.AddListener(Standby);
        WalkButton.onClick.AddListener(Walk);
        AttackButton.onClick.AddListener(Attack);
        KnockbackButton.onClick.AddListener(Knockback);
        FallButton.onClick.AddListener(Fall);
        WinterButton.onClick.AddListener(Winter);
        SummerButton.onClick.AddListener(Summer);
        SpringButton.onClick.AddListener(Spring);
        
        Initialize().Forget();
    }


    async UniTask<Unit> Initialize()
    {
        MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        Units = new List<GameObject>();
        UnitEntities = new List<MstUnitEntity>();

        foreach (int id in MstUnitIds)
        {
            // Loads one prefab at a time in list order, so both lists keep the order of
            // MstUnitIds.
            GameObject loadedGameObject = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + id);

            GameObject unitGameObject = Instantiate(loadedGameObject,
                UnitContainerObj.transform);
            unitGameObject.gameObject.SetActive(false);
            Units.Add(unitGameObject);
            UnitEntities.Add(MasterDataManager.MstUnit.GetEntityFromId(id));
        }

        Units[unitIndex].SetActive(true);
        UnitSkeletonAnimation = Units[unitIndex].GetComponent<SkeletonGraphic>();

        //デフォルトスケールでは小さいので0からやる
        UnitSkeletonAnimation.gameObject.transform.localScale = Vector3.zero;

        //1秒後にユニットぽよんぽよんしてスノーが変化する
        await UniTask.Delay(1000);
        // The season comes from the shown unit's master entry, so the dome matches that unit
        // before it grows in.
        SetSeason(UnitEntities[unitIndex].Season);

        
        UnitSkeletonAnimation.gameObject.transform
            .DOScale(Vector3.one, 0.5f);
        
        return Unit.Default;
    }

    void Next()
    {
        if (UnitSkeletonAnimation == null) return;
        // Keeps the old index so the previous unit can still be hidden after wrapping: with 3
        // units, index 2 goes to 0 and unit 2 is deactivated.
        int tmpIndex = unitIndex;
        unitIndex+=1;
        if (unitIndex >= Units.Count)
        {
            unitIndex = 0;
        }
        
        Units[tmpIndex].SetActive(false);
        Units[unitIndex].SetActive(true);
        UnitSkeletonAnimation = Units[unitIndex].GetComponent<SkeletonGraphic>();
       Standby();
        SetSeason(UnitEntities[unitIndex].Season);
        
        
        
    }
    
    
    void Prev()
    {
        if (UnitSkeletonAnimation == null) return;
        
        int tmpIndex = unitIndex;
        unitIndex-=1;
        // Wraps to the last unit: from 0 with 3 units, the index becomes 2.
        if (unitIndex < 0)
        {
            unitIndex = Units.Count - 1;
        }
        
        Units[tmpIndex].SetActive(false);
        Units[unitIndex].SetActive(true);
        UnitSkeletonAnimation = Units[unitIndex].GetComponent<SkeletonGraphic>();
       Standby();
        
        SetSeason(UnitEntities[unitIndex].Season);
    }
    

    void Attack()
    {
        if (UnitSkeletonAnimation == null) return;
        UnitSkeletonAnimation.AnimationState.SetAnimation(
            0, CommonAnims.Attack.ToString(), false);
        UnitSkeletonAnimation.Skeleton.SetToSetupPose();
        // Queued with zero delay after the one-shot attack, so the unit returns to its standby
        // loop once the attack ends.
        UnitSkeletonAnimation.AnimationState.AddAnimation(
            0, CommonAnims.Standby.ToString(), true, 0f);
    }

    
    void Standby()
    {
        if (UnitSkeletonAnimation == null) return;
        UnitSkeletonAnimation.AnimationState.SetAnimation(
            0, CommonAnims.Standby.ToString(), true);
        UnitSkeletonAnimation.Skeleton.SetToSetupPose();
    }
    
    void Knockback()
    {
        if (UnitSkeletonAnimation == null) return;
        UnitSkeletonAnimation.AnimationState.SetAnimation(
            0,  CommonAnims.Knockback.ToString(), false);
        UnitSkeletonAnimation.Skeleton.SetToSetupPose();
        // As in Attack, the knockback plays once and then standby loops.
        UnitSkeletonAnimation.AnimationState.AddAnimation(
            0,  CommonAnims.Standby.ToString(), true, 0f);
    }
    
    void Walk()
    {
        if (UnitSkeletonAnimation == null) return;
        UnitSkeletonAnimation.AnimationState.SetAnimation(
            0,  CommonAnims.Walk.ToString(), true);
        UnitSkeletonAnimation.Skeleton.SetToSetupPose();
    }


    void Fall()
    {
        
        SetSeason(Enums.Season.Fall);
    }

    void Winter()
    {
        SetSeason(Enums.Season.Winter);
        
    }

    void Spring()
    {
        
        
        SetSeason(Enums.Season.Spring);
    }

    void Summer()
    {
        SetSeason(Enums.Season.Summer);
    }


    /// <summary>
    /// Rebuilds the dome from scratch: it clears all three tracks, picks the skin named after the
    /// season, plays the awake animation once and then loops on track 0, and runs the glass shine
    /// on track 1 and the loop on track 2 alongside.
    /// </summary>
    void SetSeason(Enums.Season seasons)
    {

        SnowDomeAnim.AnimationState.ClearTrack(0);
        SnowDomeAnim.AnimationState.ClearTrack(1);
        SnowDomeAnim.AnimationState.ClearTrack(2);

        // Skin names must match the enum member names, since ToString is used as is.
        SnowDomeAnim.Skeleton.SetSkin(seasons.ToString());
        SnowDomeAnim.AnimationState.SetAnimation(
            0, "0_Awake", false);
        SnowDomeAnim.AnimationState.AddAnimation(
            0, "0_Loop", true, 0f);


        SnowDomeAnim.AnimationState.SetAnimation(
            1, "1_GlassKiraKira", true);
            
        SnowDomeAnim.AnimationState.SetAnimation(
            2, "2_Loop", true);
        
        // Resets bones and slots to the setup pose so no pose from the previous animations carries
        // over.
        SnowDomeAnim.Skeleton.SetToSetupPose();
        
        
    }
    
}
