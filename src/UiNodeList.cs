/*
 * Holds nodes spawned from NodePrefab under ContentWrapperObj. Initialize destroys any existing
 * nodes and starts an empty list. AddAndGetNode spawns one more node and returns its UiNodeBase
 * for the caller to fill in.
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

public class UiNodeList :
    MonoBehaviour
{
    [SerializeField] private GameObject ContentWrapperObj;
    [SerializeField] private List<GameObject> NodeList = new List<GameObject>();
    [SerializeField] public GameObject NodePrefab;

    public bool Initialized { get; private set; }

    private Subject<int> onNodeSelected = new Subject<int>();
    public IObservable<int> OnNodeSelected
    {
        get
        {
            return onNodeSelected;
        }
    }

    public bool Initialize()
    {
        gameObject.SetActive(true);

        foreach (var node in NodeList)
        {
            // Null entries are skipped; Destroy takes effect at the end of the frame.
            if (node != null) Destroy(node);
        }
        NodeList = new List<GameObject>();

        Initialized = true;

        return true;
    }

    public UiNodeBase AddAndGetNode()
    {
        // The first add initializes lazily, which also destroys nodes assigned in the inspector
        // list.
        if(!Initialized) Initialize();

        GameObject obj = Instantiate(NodePrefab, ContentWrapperObj.transform);
        // Null when the prefab has no UiNodeBase-derived component.
        UiNodeBase uiNode = obj.GetComponent<UiNodeBase>();

        NodeList.Add(obj);

        return uiNode;
    }
}
