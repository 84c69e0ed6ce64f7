/*
 * Builds one button per entry of an id-to-label dictionary under ContentWrapperObj and reports
 * clicks through OnNodeSelected, without keeping any selection of its own. ReloadNodeButtons
 * destroys the previous buttons first, so Initialize or a reload replaces them with the buttons of
 * the given dictionary.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UniRx;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using Sirenix.OdinInspector;

public class UiSimpleList :
    MonoBehaviour
{
    [SerializeField] private GameObject ContentWrapperObj;
    [SerializeField] private GameObject NodeButtonPrefab;

    private Dictionary<int, GameObject> NodeList = new Dictionary<int, GameObject>();
    private Dictionary<int, Image> NodeImageList = new Dictionary<int, Image>();

    private Subject<int> onNodeSelected = new Subject<int>();
    public IObservable<int> OnNodeSelected
    {
        get
        {
            return onNodeSelected;
        }
    }

    public bool Initialize(Dictionary<int, string> list)
    {
        gameObject.SetActive(true);

        ReloadNodeButtons(list);
        return true;
    }

    void Start()
    {
    }

    public void ReloadNodeButtons(Dictionary<int, string> list, int initialSelect = 1)
    {
        foreach (var node in NodeList)
        {
            if (node.Value != null) Destroy(node.Value);
        }
        NodeList = new Dictionary<int, GameObject>();
        NodeImageList = new Dictionary<int, Image>();

        if (list == null)
        {
            list = new Dictionary<int, string>();
        }

        foreach (var node in list)
        {
            GameObject obj = Instantiate(NodeButtonPrefab, ContentWrapperObj.transform);

            obj.GetComponentInChildren<Text>().text = node.Value;

            // Each closure captures its own entry, so a click sends that button's id.
            obj.GetComponent<Button>().onClick.AddListener(() => {SelectNode(node.Key);});

            NodeList.Add(node.Key, obj);
            NodeImageList.Add(node.Key, obj.GetComponent<Image>());
        }
    }

    public void SelectNode(int nodeId)
    {
        // Every subscriber to OnNodeSelected receives the id; nothing here checks that it matches
        // a current button.
        onNodeSelected.OnNext(nodeId);
    }
}
