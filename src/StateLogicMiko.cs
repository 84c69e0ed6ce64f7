/*
 * Unit state logic that, on each attack entry, picks one of three attack animations by weight and
 * wires that animation's Spine events to damage and completion handling.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Spine;
using GameModels.Unit;


public class StateLogicMiko : UnitStateLogicBase
{
    private Dictionary<int, int> attackList;

    public override void InitializeLogic(UnitCore unitCore, SymphonyManager symphonyManager, UnitStateMachine unitStateMachine)
    {
        UnitCore = unitCore;
        _symphonyManager = symphonyManager;
        _unitStateMachine = unitStateMachine;

        // Keys are the suffix appended to "Attack" for the animation name, so key 2 plays
        // "Attack2"; the values are the draw weights.
        attackList = new Dictionary<int, int>() { {1, 70}, {2, 20}, {3, 10} };    // 1:70, 2:20, 3:10

        this._unitStateMachine.ChangeToStandby();
    }


    
    /// <summary>
    /// 攻撃エントリー
    /// （ここかOnEnter）でアニメーションをセットする
    /// </summary>
    public override void AttackOnEnter()
    {
        var randomAttackNum = Utility.RandomSortByWeight(attackList).First();    // 重み付き抽選

        var track = this.UnitCore.SkeletonAnimation.AnimationState.SetAnimation(0, "Attack" + randomAttackNum, false); // 攻撃開始
        // Reset right after SetAnimation so bones left posed by the previous animation do not
        // carry into the new one.
        this.UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();    // 姿勢リセット

        track.Event += UnitCore.Attack.ShootDamage;    // 攻撃イベント　→　敵の処理
        track.Complete += AttackOnSpineComplete;    // 攻撃終了　→　プレイヤーの処理

        this.UnitCore.Attack.OnEnter();
    }
}
