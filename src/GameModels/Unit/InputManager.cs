/*
 * Singleton that creates input components from prefabs in the resources input folder and keeps
 * them as its own children. AddPlayerUnitInput creates the player's two inputs once. AddInput
 * creates AI inputs per unit, and they are looked up by unit number. It also holds the player's
 * unit number, an auto-mode flag and a flag saying whether input may be switched, which other code
 * reads and sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UniRx.Triggers;
using Cysharp.Threading.Tasks;

namespace GameModels.Unit
{
    public class InputManager : SingletonMonoBehaviour<InputManager>
    {
        public Dictionary<int, AbstractInput> AIInputList = new Dictionary<int, AbstractInput>();
        [HideInInspector]
        public IntReactiveProperty PlayerUnitNum = new IntReactiveProperty(0);
        [HideInInspector]
        public BoolReactiveProperty IsAutoMode = new BoolReactiveProperty(false);

        public AbstractInput SemiAutoInput;
        public AbstractInput ManualInput;

        private bool AbleToChangeInput = true;

        bool _playerInputAdded;
        /// <summary>
        /// After the first call has completed, later calls return at once; the flag is set only
        /// after both prefabs are instantiated.
        /// </summary>
        public async UniTask<UniRx.Unit> AddPlayerUnitInput(){
            if(_playerInputAdded){
                return UniRx.Unit.Default;
            }
            GameObject SemiAutoInputPrefab = await Resources.LoadAsync(Const.RESOURCE_INPUT_DIR + "SemiAutoInput") as GameObject;
            GameObject ManualInputPrefab = await Resources.LoadAsync(Const.RESOURCE_INPUT_DIR + "ManualInput") as GameObject;

            SemiAutoInput = Instantiate(SemiAutoInputPrefab,transform).GetComponent<AbstractInput>();
            ManualInput = Instantiate(ManualInputPrefab,transform).GetComponent<AbstractInput>();

            _playerInputAdded = true;

            return UniRx.Unit.Default;
        }

        /// <summary>
        /// ユニット番号とプレハブ名を受け取り、Inputを生成して、AIInputListに格納する
        /// </summary>
        /// <param name="unitNum">ユニット番号</param>
        /// <param name="inputPrefabName">Inputプレハブ名</param>
        public async UniTask<AbstractInput> AddInput(int unitNum,string inputPrefabName)
        {
            GameObject inputPrefab = await Resources.LoadAsync(Const.RESOURCE_INPUT_DIR + inputPrefabName) as GameObject;
            // If no prefab has the given name, the UnControllableInput prefab is used instead.
            if(inputPrefab == null){
                inputPrefab = await Resources.LoadAsync(Const.RESOURCE_INPUT_DIR + "UnControllableInput") as GameObject;
            }

            AbstractInput ai = Instantiate(inputPrefab,transform).GetComponent<AbstractInput>();
            // Dictionary.Add throws if the unit number is already registered, so each unit number
            // can be given an input only once.
            AIInputList.Add(unitNum, ai.GetComponent<AbstractInput>());

            return ai;
        }

        
        public int GetPlayerUnitNum()
        {
            return PlayerUnitNum.Value;
        }

        public AbstractInput GetAIInputFromUnitNum(int unitNum)
        {
            // Returns null for a unit number that AddInput has not registered.
            if (AIInputList.ContainsKey(unitNum)) {
                return AIInputList[unitNum];
            }
            return null;
        }

        public bool GetInputChangeAvailable(){
            return AbleToChangeInput;
        }

        public void SetInputChangeAvailability(bool ableToChange){
            AbleToChangeInput = ableToChange;
        }
    }
}
