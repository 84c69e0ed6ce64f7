using UnityEngine;

/// <summary>
/// ステート基底クラス
/// </summary>
public class StateBase<T> where T : StateMachineBase<T>
{
    public enum State
    {
        Standby = 0,    // 0
        Walk = 10,    // 10
        Attack = 20,    // 20
        Knockback = 30,    // 30
        Knockout = 40,    // 40
    }



    /// <summary>
    /// The concrete machine, typed through the self-referencing constraint so states can use its
    /// members without casting.
    /// </summary>
    protected T machine;

    /// <summary>
    /// ChangeState compares this value, so two different instances with the same name count as the
    /// same state.
    /// </summary>
    public StateBase<T>.State stateName;

    public StateBase(T _machine)
    {
        machine = _machine;
    }

    /// <summary>
    /// 状態開始時
    /// </summary>
    public virtual void OnEnterState() { }


    /// <summary>
    /// 更新
    /// </summary>
    public virtual void OnUpdate() { }


    /// <summary>
    /// 状態終了時
    /// </summary>
    public virtual void OnExitState() { }
}



/// <summary>
/// ステートマシン基底クラス
/// </summary>
public class StateMachineBase<T> : MonoBehaviour where T : StateMachineBase<T>
{
    /// <summary>
    /// 現在の状態
    /// </summary>
    protected StateBase<T> m_currentState;

    /// <summary>
    /// 次の状態
    /// （遷移開始後、１Pass経つまでの状態。）
    /// </summary>
    protected StateBase<T> m_nextState;


    /// <summary>
    /// 状態遷移ロック
    /// </summary>
    protected bool freezeState = false;


    /// <summary>
    /// ステート変更リクエスト
    /// </summary>
    /// <param name="_nextState">遷移先ステート</param>
    /// <param name="ignoreIfSame">ステート同一時は無視する</param>
    /// <returns></returns>
    public bool ChangeState(StateBase<T> _nextState, bool ignoreIfSame = true)
    {
        // 遷移抑制状態の場合、抜ける。
        if (freezeState || (ignoreIfSame && m_currentState != null && (m_currentState.stateName == _nextState.stateName)))
        {
            // A frozen or same-state request also returns true, and any pending transition is left
            // as it was.
            return true;
        }

        // True only when no transition was pending; a second request before StateUpdate returns
        // false.
        bool isChenged = (m_nextState == null);

        // Only the latest request is kept; StateUpdate exits the current state before entering
        // this one.
        m_nextState = _nextState;

        return isChenged;
    }

    /// <summary>
    /// 更新
    /// （Managerから呼ばないと更新されない）
    /// </summary>
    public void StateUpdate()
    {
        // 遷移指示が出ている場合はステート初期化
        if (m_nextState != null)
        {
            // 現在のステータスがある場合はExit
            if (m_currentState != null)
                m_currentState.OnExitState();

            // 新しいステートの設定
            m_currentState = m_nextState;

            // ステート新Enter処理＆実行
            m_currentState.OnEnterState();

            // リセット
            m_nextState = null;
        }

        // ステートの更新
        if (m_currentState != null)
        {
            // ステート更新前の共通処理
            PreUpdateCommon();

            // 各ステートの更新処理
            m_currentState.OnUpdate();

            // ステート更新後の共通処理
            PostUpdateCommon();
        }
    }

    /// <summary>
    /// ステート更新前の共通処理
    /// （オーバーライド可能）
    /// </summary>
    public virtual void PreUpdateCommon() { }

    /// <summary>
    /// ステート更新後の共通処理
    /// （オーバーライド可能）
    /// </summary>
    public virtual void PostUpdateCommon() { }
}
