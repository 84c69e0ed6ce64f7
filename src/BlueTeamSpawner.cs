using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using static Enums;
using Pooler;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameModels.Unit;
using Unity.VisualScripting;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(UnitObjectPreparator))]
public class BlueTeamSpawner : SingletonMonoBehaviour<BlueTeamSpawner>
{
    [SerializeField]
    public UnitObjectPreparator UnitObjectPreparator;

    [SerializeField]
    public List<GameObject> SpawnPosObjList;

    [SerializeField]
    public TextMeshProUGUI MotivationCurrentText;

    [SerializeField]
    public ProgressBarPro MotivationBar;

    [SerializeField]
    public TextMeshProUGUI VoltageLvText;

    [SerializeField]
    public AudioClass SummonUnitSe;

    [SerializeField]
    public AudioClass SupportCardSe;

    [SerializeField]
    public List<UnitIconButton> _unitButtons;

    [SerializeField]
    public List<SupportCardButton> _supButtons;

    [SerializeField]
    public AudioClass VoltageUpSe;

    [SerializeField]
    public UnitCore BaseUnitCore;

    [SerializeField]
    public UnitCore SubFlagUnitCore;

    [SerializeField]
    public GameObject SummonEffectPrefab;

    [SerializeField]
    public GameObject UnitInfoPrevBox;

    [SerializeField]
    public TextMeshProUGUI UnitInfoPrevLvText;

    [SerializeField]
    public TextMeshProUGUI UnitInfoPrevNameText;

    [SerializeField]
    public UiNodeList UiAuraVsIconList;

    [SerializeField]
    public Image UnitPrevGuardIcon;

    [SerializeField]
    public TextMeshProUGUI UnitPrevGuardText;

    [SerializeField]
    public Image UnitPrevPenetrationIcon;

    [SerializeField]
    public TextMeshProUGUI UnitPrevPenetrationText;

    [SerializeField]
    public GameObject VoltageUpEffect;

    [SerializeField]
    public HolomenCutIn HolomenCutIn;

    public Dictionary<int, SpawnInfo> SpawnReadyList;
    public Dictionary<int, Parameter> ParamWithoutTrophyBonus;
    public ReactiveDictionary<int, float> SpawnCoolTimeDict;
    public Dictionary<int, SupportCardSpawnInfo> SupportInfoList;
    public ReactiveDictionary<int, float> SupportCoolTimeDict;
    public List<UnitCore> SpawnedUnitList { get; private set; }

    private float trophyVltSpdBonus;

    protected override void Init()
    {
    }

    public async UniTask<UniRx.Unit> InitializeAsync(BattleSceneManager battleSceneManager)
    {
        BattleSceneManager = battleSceneManager;

        if (SpawnPosObjList.Count <= 0)
        {
            Debug.LogError("SpawnPointObjList was null. Should be set in editor mode.");
            return UniRx.Unit.Default;
        }

        SpawnReadyList = new Dictionary<int, SpawnInfo>();
        SpawnCoolTimeDict = new ReactiveDictionary<int, float>();
        SpawnedUnitList = new List<UnitCore>();
        SupportInfoList = new Dictionary<int, SupportCardSpawnInfo>();
        SupportCoolTimeDict = new ReactiveDictionary<int, float>();
        ParamWithoutTrophyBonus = new Dictionary<int, Parameter>();

        MasterDataManager = MasterDataManager.Instance;
        UsrSaveData = SaveDataManager.Instance.GetUsrSaveData();
        SEManager = SEManager.Instance;
        _symphonyManager = SymphonyManager.Instance;

        ElasticObjectPooler = ElasticObjectPooler.Instance;

        UnitInfoPrevBox.SetActive(false);

        // パーティ情報をすべて取得
        var usrParty = UsrSaveData.UsrBattlePartyList.FirstOrDefault(data => data.UsrPartySeq == UsrSaveData.CurrentPartySeq);

        _mstMotivationEntities = MasterDataManager.MstMotivation.Entities;
        _voltageLv             = 0;
        _mstMotivationEntity   = _mstMotivationEntities.FirstOrDefault(data => data.Level == _voltageLv);
        RefreshVoltageText();

        _voltageUpEffectPoolerId = ElasticObjectPooler.Pool(VoltageUpEffect, 10);
#if UNITY_EDITOR
        var editorHelperComponent = gameObject.AddComponent<BlueTeamSpawnEditorHelper>();
        editorHelperComponent.Init(this);
#endif

        var trophyBonus = TrophyModel.GetTotalBonus();

        trophyVltSpdBonus = 1 + trophyBonus.VltSpdBonus;
        GainMotivation(trophyBonus.VltInitialBonus);

        int totalHp = 0;

        foreach (var usrUnitId in usrParty.PartyUnitIdList)
        {
            var usrUnit   = UsrSaveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == usrUnitId);

            var mstUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);

            if (mstUnitEntity == null)
            {
                Debug.LogError("Invalid mstUnitId : " + usrUnit.MstUnitId);
                continue;
            }

            var parameter = StatusCalculator.CalcUnitParameter(mstUnitEntity, usrUnit.Level + usrUnit.LimitBreak, trophyBonus, usrUnit.MstAbilityIdList);

            var parameterWithoutTrophyBonus = StatusCalculator.CalcUnitParameter(mstUnitEntity, usrUnit.Level + usrUnit.LimitBreak, new MstTrophyBonusEntity(), usrUnit.MstAbilityIdList);

            totalHp += parameter.HP;

            TotalUnitLevel += usrUnit.Level + usrUnit.LimitBreak;


            var abilityMoveSpeedRatio = AbilityModel.GetMoveSpeedRatio(usrUnit.MstAbilityIdList);

            var spawnInfo = new SpawnInfo()
            {
                MstUnitEntity = mstUnitEntity,
                UsrUnitId     = usrUnitId,
                InstrumentType = mstUnitEntity.InstrumentType,
                TeamColor     = TeamColor.TeamBlue,
                SpawnPos      = new Vector3(0, 0, 0),
                Parameter     = parameter,
                Level         = usrUnit.Level,
                AbilityMoveSpeedRatio
                    = abilityMoveSpeedRatio
            };


            await UnitObjectPreparator.LoadPrefab(Const.RESOURCE_UNIT_DIR + "Unit_" + mstUnitEntity.Id, mstUnitEntity.Id);

            // 事前にgetして一体分のオブジェクトを生成しておく (各計算に使うし)
            spawnInfo.PreparedSeq = await UnitObjectPreparator.PrepareObject(mstUnitEntity.Id, spawnInfo, true);

            SpawnReadyList.Add(mstUnitEntity.Id, spawnInfo);
            ParamWithoutTrophyBonus.Add(mstUnitEntity.Id, parameterWithoutTrophyBonus);
            SpawnCoolTimeDict.Add(mstUnitEntity.Id, 0);

            // なんかprefabじゃないと生成エラーがでるのでこっちに移動
            SummonEffectPoolerId = ElasticObjectPooler.Pool(SummonEffectPrefab, 10);

            if (mstUnitEntity.Rank >= 3)
            {
                HolomenCutIn.Prepare(mstUnitEntity.Id).Forget();
            }
        }

        AverageUnitLevel = Utility.Devide(TotalUnitLevel, usrParty.PartyUnitIdList.Count);

        // 拠点準備
        var baseUnitEntity = MasterDataManager.MstUnit.GetEntityFromId(4000);
        var baseParam      = StatusCalculator.CalcUnitParameter(baseUnitEntity, 1);

        baseParam.HP = totalHp;

        await BaseUnitCore.Initialize(BaseUnitCore.transform.position, TeamColor.TeamBlue,
                                      baseUnitEntity.InstrumentType,
                                      baseUnitEntity, 0, baseParam, Aura.None, _symphonyManager);

        if (MasterDataManager.MstStageEnemy.HasSubFlagTrigger(BattleSceneManager.StageId) == false)
        {
            SubFlagUnitCore.gameObject.SetActive(false);
        }
        else
        {
            var flagPosition = BaseUnitCore.transform.position;
            flagPosition.x -= 5;
            flagPosition.y = SpawnPosObjList.First().transform.position.y + 0.1f;
            SubFlagUnitCore.gameObject.transform.position = flagPosition;
            // 旗
            var    mstFlagEntity = MasterDataManager.MstUnit.GetEntityFromId(4003);
            var    subFlagParam  = StatusCalculator.CalcUnitParameter(mstFlagEntity, 1);
            subFlagParam.HP = Mathf.RoundToInt(Utility.Devide(totalHp, 2));
            await SubFlagUnitCore.Initialize(SubFlagUnitCore.transform.position, TeamColor.TeamBlue,
                                          mstFlagEntity.InstrumentType,
                                          mstFlagEntity, 0, subFlagParam, Aura.None, _symphonyManager);
        }

        SymphonyManager.Instance.InitializeAsync().Forget();

        foreach (var usrSupportCard in usrParty.UsrSupportCardList)
        {
            var mstSupportCardEntity = MasterDataManager.MstSupportCard.GetEntityFromId(usrSupportCard.MstSupportCardId);

            if (mstSupportCardEntity == null)
            {
                Debug.LogError("Undefined support card ID found in party, could not find mst data. SupCardId:" + usrSupportCard.MstSupportCardId);
                continue;
            }

            var supportCardPrefab = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_SUPPORT_CARD_DIR + "SupportCard_" + usrSupportCard.MstSupportCardId);

            if (supportCardPrefab.IsUnityNull())
            {
                Debug.LogError("Undefined support card ID found in party, could not find prefab. SupCardId:" + usrSupportCard.MstSupportCardId);
                continue;
            }

            var supportCardBase = Instantiate(supportCardPrefab).GetComponent<SupportCardBase>();
            supportCardBase.Prepare(mstSupportCardEntity).Forget();

            SupportInfoList.Add(mstSupportCardEntity.Id, new SupportCardSpawnInfo(supportCardBase, mstSupportCardEntity));
            SupportCoolTimeDict.Add(mstSupportCardEntity.Id, mstSupportCardEntity.CoolTime);
        }

        // 空いた枠は非表示にしておく
        var uButtonCounter = 0;

        foreach (var unitButton in _unitButtons)
        {
            unitButton.Button.enabled = false;
            unitButton.FaceIconImage.gameObject.SetActive(false);
            unitButton.CostText.gameObject.SetActive(false);
            unitButton.DisableMask.SetActive(false);
            unitButton.InstrumentIconImage.gameObject.SetActive(false);
        }

        // キー割り当て
        foreach (var keypair in SpawnReadyList)
        {
            if (_unitButtons.Count <= uButtonCounter)
            {
                break;
            }

            var unitFaceIcon = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + keypair.Key);

            if (unitFaceIcon.IsUnityNull())
            {
                Debug.LogError("FaceIcon not fount for unit id : " + keypair.Key);
            }

            var instrumentIconSprite = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + keypair.Value.InstrumentType);

            if (instrumentIconSprite.IsUnityNull())
            {
                Debug.LogError("InstrumentIcon not fount for type : " + keypair.Key);
            }

            _unitButtons[uButtonCounter].Button.onClick.AddListener(() => SpawnPartyUnit(keypair.Key).Forget());

            _unitButtons[uButtonCounter].onMouseEnter.AddListener(() => EnableUnitInfoPreview(keypair.Key));
            _unitButtons[uButtonCounter].onMouseExit.AddListener(DisableUnitInfoPreview);
            _unitButtons[uButtonCounter].onMouseDown.AddListener(() => DisableUnitInfoPreview());

            _unitButtons[uButtonCounter].CostText.text = keypair.Value.MstUnitEntity.Cost.ToString();

            _unitButtons[uButtonCounter].FaceIconImage.sprite = unitFaceIcon;
            _unitButtons[uButtonCounter].FaceIconImage.gameObject.SetActive(true);
            _unitButtons[uButtonCounter].FaceIconImage.SetNativeSize();

            _unitButtons[uButtonCounter].InstrumentIconImage.sprite = instrumentIconSprite;
            _unitButtons[uButtonCounter].InstrumentIconImage.gameObject.SetActive(true);

            _unitButtons[uButtonCounter].rank = keypair.Value.MstUnitEntity.Rank;
            _unitButtons[uButtonCounter].Initialize();

            uButtonCounter++;
        }

        var supButtonCounter = 0;

        // 空いた枠は非表示にしておく
        foreach (var supportCardButton in _supButtons)
        {
            supportCardButton.Button.enabled = false;
            supportCardButton.SupportCardImage.sprite = null;
            supportCardButton.SupportCardImage.gameObject.SetActive(false);
            supportCardButton.DisableMask.SetActive(false);
        }

        // 実際の枠に割り当てを決定していく
        foreach (var keypair in SupportInfoList)
        {
            var supportCardIconSprite = (Sprite)await Resources.LoadAsync<Sprite>(Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + keypair.Key);

            if (supportCardIconSprite == null)
            {
                Debug.LogError("Could not load SupportIcon from resources. Path:" + Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + keypair.Key);
            }
            else
            {
                _supButtons[supButtonCounter].SupportCardImage.gameObject.SetActive(true);
                _supButtons[supButtonCounter].SupportCardImage.sprite = supportCardIconSprite;
                _supButtons[supButtonCounter].SupportCardImage.SetNativeSize();
            }

            _supButtons[supButtonCounter]
                    .Button.enabled = true;

            _supButtons[supButtonCounter].Button.onClick.AddListener(() => ExecuteSupportCard(keypair.Key).Forget());
            _supButtons[supButtonCounter].Initialize();

            supButtonCounter++;
        }
        
        RefreshMotivTextAndBar();
        RefreshUnitButton();

        IsInitialized = true;

        return UniRx.Unit.Default;
    }

    void Update()
    {
        if (IsInitialized == false || BattleSceneManager.IsInBattle == false)
        {
            return;
        }

        var deltaTime = UnityEngine.Time.deltaTime;

        var bassSymphonyPower = 1f + _symphonyManager.GetSymphonyBuffPower(InstrumentType.BassDrum);

        foreach (var coolTimeKey in SpawnCoolTimeDict.Keys.ToArray())
        {
            if (SpawnCoolTimeDict[coolTimeKey] != 0)
            {
                SpawnCoolTimeDict[coolTimeKey] -= deltaTime * bassSymphonyPower;
                if (SpawnCoolTimeDict[coolTimeKey] < 0)
                {
                    SpawnCoolTimeDict[coolTimeKey] = 0;
                }
            }
        }

        var snareDrumPower = 1f + _symphonyManager.GetSymphonyBuffPower(InstrumentType.SnareDrum);

        foreach (var supCoolTimeKey in SupportCoolTimeDict.Keys.ToArray())
        {
            if (SupportCoolTimeDict[supCoolTimeKey] != 0)
            {
                SupportCoolTimeDict[supCoolTimeKey] -= deltaTime * snareDrumPower;
                if (SupportCoolTimeDict[supCoolTimeKey] < 0)
                {
                    SupportCoolTimeDict[supCoolTimeKey] = 0;
                }
            }
        }

        var cymbalPower = 1f + _symphonyManager.GetSymphonyBuffPower(InstrumentType.Cymbal);

        GainMotivation(Const.MOTIVATE_SPEED * _mstMotivationEntity.MotivSpdBonus * trophyVltSpdBonus * UnityEngine.Time.deltaTime * cymbalPower);

        var key = 0;

        foreach (var keypair in SpawnReadyList)
        {
            if (SpawnKeyCodeList.Count <= key)
            {
                break;
            }

            if (Input.GetKeyDown(SpawnKeyCodeList[key]))
            {
                SpawnPartyUnit(keypair.Key).Forget();
            }

            key++;
        }

        var supKey = 0;

        foreach (var keypair in SupportInfoList)
        {
            if (SupportKeyCodeList.Count <= supKey)
            {
                break;
            }

            if (Input.GetKeyDown(SupportKeyCodeList[supKey]))
            {
                ExecuteSupportCard(keypair.Key).Forget();
            }

            supKey++;
        }

        RefreshMotivTextAndBar();
        RefreshUnitButton();
        RefreshSupportButton();
    }

    public async UniTask<bool> SpawnPartyUnit(int mstUnitId)
    {
        if (IsInitialized == false || BattleSceneManager.IsInBattle == false)
        {
            return false;
        }

        if (SpawnReadyList.ContainsKey(mstUnitId) == false)
        {
            Debug.LogError("Invalid mstUnitId: " + mstUnitId);
            return false;
        }

        if (0 < SpawnCoolTimeDict[mstUnitId])
        {
            return false;
        }

        if (_motivCurrent < SpawnReadyList[mstUnitId].MstUnitEntity.Cost)
        {
            return false;
        }

        if (SpawnReadyList[mstUnitId].MstUnitEntity.UnitDivision == UnitDivision.Character)
        {
            //  一体しか出せないやつ
            foreach (var u in SpawnedUnitList)
            {
                if (u.MstUnitEntity.Id == mstUnitId)
                {
                    return false;
                }
            }
        }

        if (SpawnReadyList[mstUnitId].MstUnitEntity.Rank >= 3)
        {
            HolomenCutIn.EnqueueCutIn(mstUnitId);
        }

        //SE [MV-52106] サモン（ユニット）.wav	男慌て　近い　「おっとお。すげえ近いじゃねえか」
        SEManager.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);

        // クールタイム初期化
        SpawnCoolTimeDict[mstUnitId] = SpawnReadyList[mstUnitId].MstUnitEntity.CoolTime;

        // モチベーション減少
        _motivCurrent -= SpawnReadyList[mstUnitId].MstUnitEntity.Cost;
        MotivationCurrentText.text = _motivCurrent.ToString();

        var uObj = UnitObjectPreparator.GetObject(SpawnReadyList[mstUnitId].PreparedSeq);

        // 自陣左右ベースのスポーン位置別で別のものから配置
        uObj.transform.position = SpawnPosObjList[getSpawnPosSeq()].transform.position;
        uObj.SetActive(true);

        var effectSp = ElasticObjectPooler.GetByKey(SummonEffectPoolerId);
        effectSp.transform.position = uObj.transform.position;
        effectSp.SetActive(true);

        SpawnedUnitList.Add(uObj.GetComponent<UnitCore>());

        // 召喚した分の素体を順次補充する
        var unitInfo = SpawnReadyList[mstUnitId];
        unitInfo.PreparedSeq = await UnitObjectPreparator.PrepareObject(mstUnitId, SpawnReadyList[mstUnitId], false);
        
        return true;
    }

    private async UniTask<bool> ExecuteSupportCard(int mstSupportId)
    {
        if (IsInitialized == false || BattleSceneManager.IsInBattle == false)
        {
            return false;
        }

        if (SupportInfoList.ContainsKey(mstSupportId) == false)
        {
            Debug.LogError("Invalid mst support id:" + mstSupportId);
            return false;
        }

        if (0 < SupportCoolTimeDict[mstSupportId])
        {
            return false;
        }

        //SE [MV-52098] サモン（補助カード）.wav	男慌て　通常版　「おおっとお。あっぶねえぇ」 
        SEManager.Play(SupportCardSe.AudioClip, SupportCardSe.Volume);

        // クールタイム初期化
        SupportCoolTimeDict[mstSupportId] = SupportInfoList[mstSupportId].MstSupportCardEntity.CoolTime;

        SupportInfoList[mstSupportId].SupportCardBase.Execute();
        return true;
    }

    public void EnableUnitInfoPreview(int mstUnitId)
    {
        var spawnInfo = SpawnReadyList[mstUnitId];
        UnitInfoPrevLvText.text = spawnInfo.Level.ToString();

        UnitInfoPrevNameText.text = spawnInfo.MstUnitEntity.Name.ToString();

        var param = ParamWithoutTrophyBonus[mstUnitId];

        UiAuraVsIconList.Initialize();
        if (param.BlueAttack > 0)
        {
            AddAuraVsIcon(VsAuraType.BlueAttack, param.BlueAttack);
        }

        if (param.BlueDefense > 0)
        {
            AddAuraVsIcon(VsAuraType.BlueDefense, param.BlueDefense);
        }

        if (param.BlueKnock > 0)
        {
            AddAuraVsIcon(VsAuraType.BlueKnock, param.BlueKnock);
        }

        if (param.RedAttack > 0)
        {
            AddAuraVsIcon(VsAuraType.RedAttack, param.RedAttack);
        }

        if (param.RedDefense > 0)
        {
            AddAuraVsIcon(VsAuraType.RedDefense, param.RedDefense);
        }

        if (param.RedKnock > 0)
        {
            AddAuraVsIcon(VsAuraType.RedKnock, param.RedKnock);
        }

        if (param.BlackAttack > 0)
        {
            AddAuraVsIcon(VsAuraType.BlackAttack, param.BlackAttack);
        }

        if (param.BlackDefense > 0)
        {
            AddAuraVsIcon(VsAuraType.BlackDefense, param.BlackDefense);
        }

        if (param.BlackKnock > 0)
        {
            AddAuraVsIcon(VsAuraType.BlackKnock, param.BlackKnock);
        }

        if (param.GoldAttack > 0)
        {
            AddAuraVsIcon(VsAuraType.GoldAttack, param.GoldAttack);
        }

        if (param.GoldDefense > 0)
        {
            AddAuraVsIcon(VsAuraType.GoldDefense, param.GoldDefense);
        }

        if (param.GoldKnock > 0)
        {
            AddAuraVsIcon(VsAuraType.GoldKnock, param.GoldKnock);
        }

        var guardColor = new Color(0.1f, 0.22f, 0.38f);
        guardColor.a = param.Defense > 0 ? 1f : 0.5f;
        
        UnitPrevGuardText.color = guardColor;
        UnitPrevGuardText.text = new StringBuilder().Append(Mathf.FloorToInt(param.Defense * 100))
                                                    .Append("%").ToString();
        UnitPrevGuardIcon.color = param.Defense > 0 ? Color.white : new Color(1, 1, 1, 0.5f);

        var penetrationColor = new Color(0.1f, 0.22f, 0.38f);
        penetrationColor.a       = param.Penetration > 0 ? 1f : 0.5f;
        UnitPrevPenetrationText.color = penetrationColor;
        UnitPrevPenetrationText.text = new StringBuilder().Append(Mathf.FloorToInt(param.Penetration * 100))
                                                          .Append("%").ToString();
        UnitPrevPenetrationIcon.color = param.Penetration > 0 ? Color.white : new Color(1, 1, 1, 0.5f);

        UnitInfoPrevBox.SetActive(true);
    }

    private async void AddAuraVsIcon(VsAuraType vsAuraType, float ratio)
    {
        var node = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
        await node.Initialize(new UiAuraIconNode.Params()
        {
            ratio       = ratio
            , vsAuraType = vsAuraType
        });
    }

    public void DisableUnitInfoPreview()
    {
        UnitInfoPrevBox.SetActive(false);
    }

    private int _spawnPosSeq = 2;

    int getSpawnPosSeq()
    {
        var posSeq = _spawnPosSeq;
        _spawnPosSeq++;

        // 一周したらリセット
        if (_spawnPosSeq >= SpawnPosObjList.Count)
        {
            _spawnPosSeq = 0;
        }

        return posSeq;
    }

    public int _voltageLv = 1;

    public void VoltageLvUp()
    {
        if (_mstMotivationEntity.VoltMax)
        {
            return;
        }

        _voltageLv++;

        bool predicate(MstMotivationEntity data) => data.Id == _voltageLv;

        _mstMotivationEntity = _mstMotivationEntities.FirstOrDefault(predicate);

        voltTextSequence.Goto(0, true);
        voltTextSequence.Kill();

        voltTextSequence = DOTween.Sequence()
                                  .Append(VoltageLvText.rectTransform.DOScale(new Vector3(1.6f, 1.6f, 1), 0.4f).SetEase(DG.Tweening.Ease.OutCubic))
                                  .Append(VoltageLvText.rectTransform.DOScale(new Vector3(1, 1, 1), 0.4f).SetEase(DG.Tweening.Ease.InCubic));

        SEManager.Play(VoltageUpSe.AudioClip, VoltageUpSe.Volume);

        // パワーアップエフェクトをだす
        var    effect    = ElasticObjectPooler.GetByKey(_voltageUpEffectPoolerId);
        var    camera    = SingletonMonoBehaviour<CameraControl>.Instance;
        effect.transform.parent = camera.transform;
        var    localPos = camera.GetCameraComponent().ScreenToWorldPoint(VoltageLvText.transform.position);
        var    effectPos = effect.transform.position;
        effectPos.x = localPos.x;
        effectPos.y = localPos.y;
        effect.transform.position = effectPos;
        float zoomRatio = DetermineZoomRatio(camera);
        effect.transform.localScale = Vector3.one * (zoomRatio * 1.5f);
        effect.SetActive(true);

        RefreshVoltageText();

        static float DetermineZoomRatio(CameraControl camera)
        {
            float currentCameraSize = camera.GetCameraComponent().orthographicSize;
            float initialCameraSize = camera.InitialCameraSize();
            return Utility.Devide(currentCameraSize, initialCameraSize);
        }
    }

    private int _prevMotivation;

    private void RefreshMotivTextAndBar()
    {
        var motiv = Mathf.FloorToInt(_motivCurrent);

        if (_prevMotivation < motiv)
        {
            yarukiTextSequence.Goto(0, true);
            yarukiTextSequence.Kill();

            yarukiTextSequence = DOTween.Sequence()
                                        .Append(MotivationCurrentText.rectTransform.DOScale(new Vector3(1.1f, 1.3f, 1), 0.1f))
                                        .Append(MotivationCurrentText.rectTransform.DOScale(new Vector3(1, 1, 1), 0.1f));
        }

        MotivationCurrentText.text = motiv.ToString();

        MotivationBar.SetValue(_motivCurrent % 1);

        _prevMotivation = motiv;
    }

    private Sequence voltTextSequence;
    private Sequence  yarukiTextSequence;

    private void RefreshVoltageText()
    {
        VoltageLvText.text = "Lv." + _voltageLv;
    }

    private void RefreshUnitButton()
    {
        var counter = 0;

        foreach (var keypair in SpawnReadyList)
        {
            if (_unitButtons.Count <= counter)
            {
                break;
            }

            var isEnoughCost = keypair.Value.MstUnitEntity.Cost <= _motivCurrent;
            _unitButtons[counter].RefreshButton(SpawnCoolTimeDict[keypair.Key], isEnoughCost);

            counter++;
        }
    }

    private void RefreshSupportButton()
    {
        var counter = 0;

        foreach (var keypair in SupportCoolTimeDict)
        {
            if (_supButtons.Count <= counter)
            {
                break;
            }

            _supButtons[counter].RefreshButton(keypair.Value);

            counter++;
        }
    }

    private float _motivCurrent;

    public void GainMotivation(float motivation)
    {
        _motivCurrent += motivation;

        // モチベーション上限に達したのだったら、制限かけとく
        if (_motivCurrent > 99)
        {
            _motivCurrent = 99;
        }
    }

    public void RemoveKnockedUnitFromList(UnitCore unitCore)
    {
        SpawnedUnitList.Remove(unitCore);
    }

    public void StopUnits()
    {
        BaseUnitCore.DamageReceiver.SetState(false);
        BaseUnitCore.ForceStandby();
        foreach (var u in SpawnedUnitList)
        {
            u.DamageReceiver.SetState(false);
            u.ForceStandby();
        }
    }

    public void SubFlagBroken()
    {
        var playerLevelBonus = Mathf.RoundToInt(UsrSaveData.PlayerLevel * 0.3f);

        if(playerLevelBonus > 20)
        {
            playerLevelBonus = 20;
        }

        GainMotivation(10+playerLevelBonus);
        VoltageLvUp();
    }

    public UnityEngine.UI.Button GetFirstUnitSlotButton()
    {
        return _unitButtons[0].Button;
    }

    private List<MstMotivationEntity> _mstMotivationEntities;

    private MasterDataManager MasterDataManager;

    private UsrSaveData UsrSaveData;

    private BattleSceneManager BattleSceneManager;

    private SEManager SEManager;

    private bool IsInitialized;

    private List<KeyCode> SpawnKeyCodeList = new List<KeyCode>()
    {
        KeyCode.T,
        KeyCode.R,
        KeyCode.E,

        KeyCode.W,
        KeyCode.G,
        KeyCode.F,

        KeyCode.D,
        KeyCode.S
    };

    private List<KeyCode> SupportKeyCodeList = new List<KeyCode>()
    {
        KeyCode.Alpha5,
        KeyCode.Alpha4
    };

    private SymphonyManager _symphonyManager;

    MstMotivationEntity _mstMotivationEntity;

    private ElasticObjectPooler ElasticObjectPooler;

    private int SummonEffectPoolerId;

    public int TotalUnitLevel;
    public float AverageUnitLevel;

    private int _voltageUpEffectPoolerId;

    [SerializeField]
    protected void Button1()
    {
        SpawnPartyUnit(Const.PEKOMON_MST_ID).Forget();
    }

    [SerializeField]
    protected void Button2()
    {
        SpawnPartyUnit(Const.DANINSAN_MST_ID).Forget();
    }

    [SerializeField]
    protected void Button3()
    {
        SpawnPartyUnit(2000).Forget();
    }
}
