/*
 * Builds one button per entry of an id-to-label dictionary and keeps a single selection in
 * SelectedNode. A click writes its id there, and the subscription made in Start recolors all
 * buttons, tweening the selected one to 1.1 scale and the rest to 1. Rebuilding destroys the old
 * buttons and resets the three id-keyed dictionaries, which are filled with the same keys.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using Sirenix.OdinInspector;

public class UiSelectableList :
    MonoBehaviour
{
    [SerializeField] private GameObject ContentWrapperObj;
    [SerializeField] private GameObject NodeButtonPrefab;

    /// <summary>
    /// Colors for unselected and selected buttons, applied in UpdateNodeView.
    /// </summary>
    [SerializeField] private Color ColorDefault = new Color(0.18f, 0.18f, 0.18f);
    [SerializeField] private Color ColorSelected = new Color(0.45f, 0.25f, 0.04f);

    [HideInInspector]
    public IntReactiveProperty SelectedNode = new IntReactiveProperty(0);

    private Dictionary<int, GameObject> NodeList = new Dictionary<int, GameObject>();
    private Dictionary<int, Image> NodeImageList = new Dictionary<int, Image>();
    private Dictionary<int, Sequence> SequenceList = new Dictionary<int, Sequence>();

    public bool Initialize(Dictionary<int, string> list)
    {
        gameObject.SetActive(true);

        ReloadNodeButtons(list);
        return true;
    }

    void Start()
    {
        // A ReactiveProperty emits its current value on subscribe, so a list loaded before Start
        // is still drawn with its selection.
        SelectedNode.AsObservable().Subscribe(UpdateNodeView);
    }

    public void ReloadNodeButtons(Dictionary<int, string> list, int initialSelect = 1)
    {
        foreach (var node in NodeList)
        {
            if (node.Value != null) Destroy(node.Value);
        }
        NodeList = new Dictionary<int, GameObject>();
        NodeImageList = new Dictionary<int, Image>();
        SequenceList = new Dictionary<int, Sequence>();

        // A null list gives no buttons.
        if (list == null)
        {
            list = new Dictionary<int, string>();
        }

        foreach (var node in list)
        {
            GameObject obj = Instantiate(NodeButtonPrefab, ContentWrapperObj.transform);

            obj.GetComponentInChildren<Text>().text = node.Value;

            // Each closure captures its own entry, so every button selects its own id.
            obj.GetComponent<Button>().onClick.AddListener(() => {SelectNode(node.Key);});

            NodeList.Add(node.Key, obj);
            NodeImageList.Add(node.Key, obj.GetComponent<Image>());
            SequenceList.Add(node.Key, DOTween.Sequence());
        }

        // The forced notify redraws even when the id is unchanged. With the default of 1 and no
        // entry with id 1, no button is drawn as selected.
        SelectedNode.SetValueAndForceNotify(initialSelect);
    }

    public void SelectNode(int nodeId)
    {
        SelectedNode.Value = nodeId;
    }

    private void UpdateNodeView(int selectedStageId)
    {
        foreach (KeyValuePair<int, Image> node in NodeImageList)
        {
            if (node.Key == selectedStageId)
            {
                node.Value.color = this.ColorSelected;

                // Scales over 0.2 s; the new tween is stored under the node's id in SequenceList.
                SequenceList[node.Key] = DOTween.Sequence()
                    .Append(NodeList[node.Key].transform.DOScale(1.1f, 0.2f));
            }
            else
            {
                node.Value.color = this.ColorDefault;

                SequenceList[node.Key] = DOTween.Sequence()
                    .Append(NodeList[node.Key].transform.DOScale(1f, 0.2f));
            }
        }
    }
}
