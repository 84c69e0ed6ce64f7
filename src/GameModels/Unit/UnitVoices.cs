/*
 * Plays one unit's voices for four events: ready, attack, knockback and knockout. Initialize
 * registers the unit with UnitVoiceManager to get a player sequence number. Each Play method draws
 * a weighted random voice from its list, avoids repeating the voice played last for that event,
 * and remembers the new pick. It returns null without playing when there is no manager or the list
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;

using Sirenix.OdinInspector;
using UniRx;
using Unity.VisualScripting;
using static Enums;
using UnityEngine;

namespace GameModels.Unit
{
    //ユニットのボイスを管理する
    public class UnitVoices : SerializedMonoBehaviour
    {
        [SerializeField] public List<UnitVoice> UnitVoicesReady = new List<UnitVoice>();
        [SerializeField] public List<UnitVoice> UnitVoicesAttack = new List<UnitVoice>();
        [SerializeField] public List<UnitVoice> UnitVoicesKnockBack = new List<UnitVoice>();
        [SerializeField] public List<UnitVoice> UnitVoicesKnockOut = new List<UnitVoice>();
        /// <summary>
        /// Stays 0 if Initialize returns early. In those cases PlayVoice also returns early, either
        /// because there is no manager or because every list is empty, so 0 is never sent to the
        /// manager.
        /// </summary>
        private int _voicePlayerSeq;
        private int _numOfVoices;

        private UnitCore _unitCore;
        private UnitVoiceManager _unitVoiceManager;
        
        /// <summary>
        /// One remembered voice per event, so a repeat is avoided only within the same event list.
        /// </summary>
        private UnitVoice _prevPlayedReady;
        private UnitVoice _prevPlayedAttack;
        private UnitVoice _prevPlayedKnockBack;
        private UnitVoice _prevPlayedKnockOut;
   

        /// <summary>
        /// Must finish before any Play method runs, so that the manager and the sequence number are
        /// set.
        /// </summary>
        public async UniTask<UniRx.Unit> Initialize(UnitCore unitCore)
        {
            _unitCore = unitCore;
            _unitVoiceManager=UnitVoiceManager.Instance;
            
            if (_unitVoiceManager.IsUnityNull()) return UniRx.Unit.Default;
            _numOfVoices = UnitVoicesReady.Count + UnitVoicesAttack.Count + UnitVoicesKnockBack.Count +UnitVoicesKnockOut.Count;
            
            // Units with no voices at all are never registered with the manager.
            if(_numOfVoices==0) return UniRx.Unit.Default;
            int voicePlayerSeq = await _unitVoiceManager.RegisterUnit(_unitCore);
            this._voicePlayerSeq = voicePlayerSeq;
            
            return UniRx.Unit.Default;
        }
        
        public async UniTask<UniRx.Unit> PlayReadyVoice()
        {
             // A null result clears the memory, so the next draw may pick any voice.
             UnitVoice playedVoice = await PlayVoice(this.UnitVoicesReady,this._prevPlayedReady);
            _prevPlayedReady = playedVoice;
            return UniRx.Unit.Default;
        }
        public async UniTask<UniRx.Unit> PlayAttackVoice()
        {
            UnitVoice playedVoice = await PlayVoice(this.UnitVoicesAttack,this._prevPlayedAttack);
            _prevPlayedAttack = playedVoice;
            return UniRx.Unit.Default;
        }
        public async UniTask<UniRx.Unit> PlayKnockBackVoice()
        {
            UnitVoice playedVoice = await PlayVoice(this.UnitVoicesKnockBack,this._prevPlayedKnockBack);
            _prevPlayedKnockBack = playedVoice;
            return UniRx.Unit.Default;
        }
        public async UniTask<UniRx.Unit> PlayKnockOutVoice()
        {
            UnitVoice playedVoice = await PlayVoice(this.UnitVoicesKnockOut,this._prevPlayedKnockOut);
            _prevPlayedKnockOut = playedVoice;
            return UniRx.Unit.Default;
        }

        public async UniTask<UnitVoice> PlayVoice(List<UnitVoice> unitVoice, UnitVoice prevPlayedVoice)
        {
            if(_unitVoiceManager.IsUnityNull()) return null;
            if(unitVoice.Count == 0) return null;
            var targetUnitVoice = await LotteryVoice(unitVoice, prevPlayedVoice);
             // Every voice goes through the same player sequence number from registration.
             _unitVoiceManager.Play(_voicePlayerSeq, targetUnitVoice.AudioClip);
          
             return targetUnitVoice;
        }

        /// <summary>
        /// Adds each candidate index PercentWeight times, then picks a random entry. For example,
        /// with weights A=2, B=1 and C=3, and B played last, the list is [0,0,2,2,2], so A has a
        /// 2/5 chance and C has 3/5. A weight of 0 or less leaves a voice out.
        /// </summary>
        private async UniTask<UnitVoice> LotteryVoice(List<UnitVoice> unitVoices, UnitVoice prevPlayedVoice)
        {
            
            // If the list ends up empty, as when the only voice is the previous one or all weights
            // are 0, the first voice is returned, so a repeat is possible.
            List<int> randomList = new List<int>();
            var listLength = unitVoices.Count;
            for (int i = 0; i < listLength; i++)
            {
                //前回と同じボイスが選ばれないようにする
                if (prevPlayedVoice.IsUnityNull()|| unitVoices[i] != prevPlayedVoice)
                {
                    //ボイスの割合
                    int pW = unitVoices[i].PercentWeight;
                    for(int j = 0; j < pW; ++j)
                    {
                        randomList.Add(i);
                    }
                }
            }

            //候補がなければ先頭のボイスを使う
            if (randomList.Count == 0) return unitVoices[0];
            
            //リストに格納したランダムな数から、現在のIndexを取得する
            var idx = randomList[UnityEngine.Random.Range(0, randomList.Count)];
             

             
           // Random.Range with ints excludes the upper bound, so the picked index always falls
           // within the list.
           return unitVoices[idx];
        }
    }
}
