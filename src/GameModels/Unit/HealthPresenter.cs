/*
 * Draws a unit's HP as a rotated mask plus a number, and shakes the bar when one change removes
 * enough HP. Initialize draws once with the current values. It then subscribes to both CurrentHP
 * and MaxHP, so a change to either redraws through UpdateHealthBar.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Linq;
using DG.Tweening;
using TMPro;

namespace GameModels.Unit
{
    public class HealthPresenter : MonoBehaviour
    {
        [SerializeField]
        public HealthManager HealthManager;
        [SerializeField]
        public TextMeshProUGUI TextCurrentHP;
        [SerializeField]
        public GameObject HealthMaskObj;
        /// <summary>  
        /// HP0時のz軸角度 
        /// </summary>
        [SerializeField]
        public float MaxRotationZ;
        /// <summary>  
        /// HPmax時のz軸角度
        /// </summary>
        [SerializeField]
        public float MinRotationZ;

        Sequence sequence;
        private RectTransform RectTransform;
        /// <summary>
        /// HP from the previous redraw, used to measure how much the latest change removed; it
        /// starts at 0, so the first redraw never shakes.
        /// </summary>
        int currentHealth;


        public void Initialize(HealthManager healthManager)
        {
            this.HealthManager = healthManager;
            UpdateHealthBar(this.HealthManager.CurrentHP.Value,this.HealthManager.MaxHP.Value);

            RectTransform = GetComponent<RectTransform>();

            this.HealthManager.CurrentHP.AsObservable().Subscribe(CurrentHP =>
            {
                UpdateHealthBar(CurrentHP,this.HealthManager.MaxHP.Value);
            });

            this.HealthManager.MaxHP.AsObservable().Subscribe(MaxHP =>
            {
                UpdateHealthBar(this.HealthManager.CurrentHP.Value,MaxHP);
            });
        }

        private void UpdateHealthBar(int current, int max)
        {
            HealthMaskObj.transform.rotation = Quaternion.Euler(0,0,CalcRotationFromRetio(current,max));
            TextCurrentHP.text = current.ToString();

            // The drop is measured as a fraction of max HP, and a rise gives a negative value and
            // no shake; e.g. going from 100 to 94 with max 200 gives 0.03, so the strength is 0.3.
            float DmgRatio = (float)(currentHealth - current) / (float)max;
            if(DmgRatio >= 0.01f){
                float ShakeStrength = 0.2f;
                if(DmgRatio >= 0.10f){ 
                    ShakeStrength = 0.5f;
                }else if(DmgRatio >= 0.05f){ 
                    ShakeStrength = 0.4f;
                }else if(DmgRatio >= 0.03f){ 
                    ShakeStrength = 0.3f;
                }

                // The running shake is jumped to its start and killed before a new one begins, so
                // shakes do not stack and the bar goes back to its rest position first.
                sequence.Goto(0,true);
                sequence.Kill();
                sequence = DOTween.Sequence()
                    .Append(RectTransform.DOShakePosition(.3f,ShakeStrength,50).SetRelative().SetEase(Ease.OutExpo));
            }

            currentHealth = current;
        }

        private float CalcRotationFromRetio(int current, int max)
        {
            // Linear between the two fields, with MinRotationZ at 0 HP and MaxRotationZ at full
            // HP; e.g. min 10, max 90 and 25 of 100 HP give 80 × 0.25 + 10 = 30.
            return (MaxRotationZ - MinRotationZ) * ((float)current / (float)max) + MinRotationZ;
        }
    }
}
