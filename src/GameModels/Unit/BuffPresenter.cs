/*
 * Shows a unit's buffs as icons, each with a buff or debuff arrow, in a fixed set of UI slots,
 * plus an optional text box listing them. Initialize must run first. It registers the icon and
 * arrow prefabs with the shared ElasticObjectPooler and subscribes to additions and removals on
 * the BuffManager's BuffList. Each of those events rebuilds the icons from scratch. While the
 * detail box is enabled, Update rewrites its text every frame so the shown durations stay current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Linq;
using TMPro;
using Sirenix.OdinInspector;

namespace GameModels.Unit
{
    public class BuffPresenter : SerializedMonoBehaviour
    {
        [SerializeField]
        private Dictionary<Enums.BuffIcon, GameObject> BuffIconPrefabList;
        [SerializeField]
        private GameObject BuffArrowPrefab;
        [SerializeField]
        private GameObject DebuffArrowPrefab;
        [SerializeField]
        private List<GameObject> BuffIconSlotList;
        [SerializeField]
        private GameObject BuffDetailBox;
        [SerializeField]
        private TextMeshProUGUI BuffDetailText;

        private BuffManager BuffManager;
        private Pooler.ElasticObjectPooler ElasticObjectPooler;

        /// <summary>
        /// Pool key per icon type, filled in Initialize and used by RefreashBuffIcon to take icons
        /// from the pooler.
        /// </summary>
        Dictionary<Enums.BuffIcon,int> _seqBuffIconDict = new Dictionary<Enums.BuffIcon, int>();
        int _seqBuffArrow;
        int _seqDebuffArrow;

        /// <summary>
        /// Every icon and arrow object this presenter has placed so far; RefreashBuffIcon parks all
        /// of them back under the pooler before laying out the current buffs.
        /// </summary>
        private List<GameObject> BuffIconObjList = new List<GameObject>();
        private List<GameObject> ArrowIconObjList = new List<GameObject>();
        private RectTransform RectTransform;

        private bool BuffDetailEnabled;

        public void Initialize(BuffManager buffManager)
        {
            this.BuffManager = buffManager;
            ElasticObjectPooler = Pooler.ElasticObjectPooler.Instance;

            if(BuffDetailBox != null){
                BuffDetailBox.SetActive(false);
                BuffDetailText.text = "";
            }

            // Each icon prefab starts with 3 pooled copies and each arrow prefab with 4; more are
            // created on demand because Pool grows by default.
            foreach(KeyValuePair<Enums.BuffIcon,GameObject> kvp in BuffIconPrefabList)
            {
                int seq = ElasticObjectPooler.Pool(kvp.Value,3);
                _seqBuffIconDict.Add(kvp.Key,seq);
            }

            _seqBuffArrow = ElasticObjectPooler.Pool(BuffArrowPrefab,4);
            _seqDebuffArrow = ElasticObjectPooler.Pool(DebuffArrowPrefab,4);

            // Both subscriptions ignore the event value and redraw from the whole BuffList, so the
            // icons follow the dictionary's current contents.
            this.BuffManager.BuffList.ObserveAdd().Subscribe(buffList =>
            {
                RefreashBuffIcon(this.BuffManager.BuffList);
            });
            this.BuffManager.BuffList.ObserveRemove().Subscribe(buffList =>
            {
                RefreashBuffIcon(this.BuffManager.BuffList);
            });
        }

        public void Update(){
            if(BuffDetailEnabled){
                RefreashBuffDetailText(BuffManager.BuffList);
            }
        }
        
        private void RefreashBuffIcon(ReactiveDictionary<int,Buff> buffList)
        {
            // Objects are deactivated and moved back under the pooler first, so reused objects
            // leave their old slot and the slots start empty.
            foreach(GameObject BuffIconObj in BuffIconObjList){
                BuffIconObj.SetActive(false);
                BuffIconObj.transform.SetParent(ElasticObjectPooler.transform);
            } 
            foreach(GameObject ArrowIconObj in ArrowIconObjList){
                ArrowIconObj.SetActive(false);
                ArrowIconObj.transform.SetParent(ElasticObjectPooler.transform);
            }

            // seq is the slot index; once it reaches the slot count the remaining buffs get no
            // icon, e.g. with 4 slots the 5th buff onward is not shown.
            int seq = 0;
            foreach(KeyValuePair<int,Buff> kvp in buffList){
                if(BuffIconSlotList.Count <= seq){
                    return;
                }
                // A buff whose icon type has no prefab shows nothing but still uses up its slot,
                // because seq is increased outside this check.
                if(BuffIconPrefabList.ContainsKey(kvp.Value.BuffIcon)){
                    GameObject GO = ElasticObjectPooler.GetByKey(_seqBuffIconDict[kvp.Value.BuffIcon]);
                    GO.transform.position = BuffIconSlotList[seq].transform.position;
                    GO.transform.SetParent(BuffIconSlotList[seq].transform);
                    GO.SetActive(true);
                    BuffIconObjList.Add(GO);

                    // The arrow goes into the same slot as its icon; the Buff type takes the buff
                    // arrow pool and any other type the debuff arrow pool.
                    int suq = kvp.Value.BuffType == Enums.BuffType.Buff ? _seqBuffArrow : _seqDebuffArrow;
                    GameObject ArrowGO = ElasticObjectPooler.GetByKey(suq);
                    ArrowGO.transform.position = BuffIconSlotList[seq].transform.position;
                    ArrowGO.transform.SetParent(BuffIconSlotList[seq].transform);
                    ArrowGO.SetActive(true);
                    ArrowIconObjList.Add(ArrowGO);
                }
                seq++;
            }
        }

        private void RefreashBuffDetailText(ReactiveDictionary<int,Buff> buffList){
            BuffDetailText.text = "";
            foreach(KeyValuePair<int,Buff> kvp in buffList){
                // One line per buff, with its duration floored to whole seconds, e.g. 4.7 shows as
                // 4; debuff lines are wrapped in the red color tag.
                string text = kvp.Value.BuffName + " (" + Mathf.FloorToInt(kvp.Value.Duration) + "秒)<br>";
                if(kvp.Value.BuffType == Enums.BuffType.Debuff){
                    text = Utility.SetTMProColorTag(text,Const.UI_TEXT_COLOR_RED);
                }
                BuffDetailText.text += text;
            }
        }

        public void EnableBuffDetailBox(){
            // The box opens only when there is at least one buff; otherwise nothing changes and
            // Update keeps skipping the refresh.
            if(BuffManager.BuffList.Count > 0){
                RefreashBuffDetailText(BuffManager.BuffList);
                BuffDetailBox.SetActive(true);
                BuffDetailEnabled = true;
            }
        }

        public void DisableBuffDetailBox(){
            BuffDetailBox.SetActive(false);
            BuffDetailEnabled = false;
        }
    }
}
