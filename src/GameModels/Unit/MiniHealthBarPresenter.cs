/*
 * Builds a small health bar under a unit and keeps it in step with the unit's HP. Initialize
 * decides whether the bar is shown, loads a bar prefab and instantiates it as a child, then
 * subscribes to both HP reactive values. Each change calls UpdateHealthBar, which redraws the fill
 * and the text and hides or shows the bar. When the bar is not shown, UpdateHealthBar returns at
 * once, so the subscriptions are harmless.
 */
using Cysharp.Threading.Tasks;
using static Enums;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;

namespace GameModels.Unit
{
    /// <summary>
    /// ミニ体力バーの表示を行います（メニュー画面は除く）
    /// </summary>
    public class MiniHealthBarPresenter : MonoBehaviour
    {
        private ProgressBarPro ProgressBarPro;
        private HealthManager HealthManager;

        public bool IsHealthBarActive { get; private set; }
        bool KnockOut;

        MiniHealthBarText HealthBarText;

        public async UniTask<UniRx.Unit> Initialize(
               HealthManager healthManager
             , bool isBoss
             , bool isEnemy
             , int Rank)
        {
            HealthManager = healthManager;

            //体力バー表示可否の判定
            IsHealthBarActive = isBoss || !isEnemy && Rank >= 3;
            if (!IsHealthBarActive)
                return default;

            // プレハブを読み込む
            string barPath = isEnemy ? "BossHpBar" : "BlueHpBar";
            var prefab = (GameObject)await Resources.LoadAsync(Const.RESOURCE_HP_BAR_DIR + barPath);
            if(prefab == null)
            {
                Debug.LogError("Couldn't load HealthBarPrefab. Path:" + Const.RESOURCE_HP_BAR_DIR + barPath);
                // Clearing the flag makes later UpdateHealthBar calls return early instead of
                // using a ProgressBarPro that was never created.
                IsHealthBarActive = false;
                return default;
            }

            // インスタンスを生成
            ProgressBarPro = Instantiate(prefab, transform.transform).GetComponent<ProgressBarPro>();

            //位置調整
            var bar = ProgressBarPro.transform;
            var pos = bar.position;
            pos.y = -0.24f;
            bar.position = pos;
            // Divides out the size of the parent's x scale so the bar keeps its prefab size under
            // a scaled unit. With a parent scale of 2 the bar's scale is halved.
            bar.localScale *= Utility.Devide(1, Mathf.Abs(this.transform.localScale.x));

            // 体力テキストを取得
            HealthBarText = ProgressBarPro.gameObject.GetComponent<MiniHealthBarText>();
            if(HealthBarText != null)
                HealthBarText.HealthText.text = "";

            //敵の場合、順序と表示をミラー
            if (isEnemy && HealthBarText != null)
            {
                // UnitCore.Initialize later gives TeamBlue units a positive x scale and all other
                // teams a negative one. Flipping the text here cancels that mirror, so the text
                // stays readable.
                var go = HealthBarText.gameObject;
                var scale = go.transform.localScale;
                scale.x *= -1;
                go.transform.localScale = scale;
            }

            // Draws once before the subscriptions exist. UnitCore sets MaxHP and CurrentHP after
            // this method returns, and those changes arrive through the subscriptions below.
            UpdateHealthBar(HealthManager.CurrentHP.Value, HealthManager.MaxHP.Value);

            HealthManager.CurrentHP.AsObservable().Subscribe(
                CurrentHP => UpdateHealthBar(CurrentHP, HealthManager.MaxHP.Value)
                );
            HealthManager.MaxHP.AsObservable().Subscribe(
                MaxHP => UpdateHealthBar(HealthManager.CurrentHP.Value, MaxHP) 
                );

            return default;
        }

        private void UpdateHealthBar(int current, int max)
        {
            if (!IsHealthBarActive)
                return;

            // Fill ratio. For example, 30 HP of 120 gives 0.25.
            ProgressBarPro.Value = current / (float)max;
            if (HealthBarText != null)
                HealthBarText.HealthText.text = $"{current} / {max}";

            // HP at or below zero hides the bar. Any later update with HP above zero shows it
            // again.
            KnockOut = current <= 0;
            if (KnockOut)
            {
                ProgressBarPro.gameObject.SetActive(false);
                return;
            }
            ProgressBarPro.gameObject.SetActive(true);
        }
    }
}
