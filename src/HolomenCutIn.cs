/*
 * Plays character cut-ins one at a time. Prepare loads and hides a UI prefab per id, EnqueueCutIn
 * queues ids, and Update hands the next id to StartCutIn whenever none is playing. StartCutIn
 * slides the unit in, holds it, slides it out, then clears IsPlaying so the next id can start.
 */
using System.Collections.Generic;

using Cysharp.Threading.Tasks;

using UnityEngine;

using DG.Tweening;

using UniRx;

public class HolomenCutIn : MonoBehaviour
{


    [SerializeField] public GameObject UIUnitContainer;
    [SerializeField] public GameObject Background;
    [SerializeField] public GameObject DefaultUnitPos;
    [SerializeField] public GameObject CutInContainer;
    public bool IsPlaying { get; private set; } = false;
    public Dictionary<int, RectTransform> UIUnits = new Dictionary<int, RectTransform>();
    public Queue<int> CutInQueue = new Queue<int>();
    private Vector2 defaultBgPos;

    public async UniTask<Unit> Prepare(int mstUnitId)
    {
        var unitPrefab = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + mstUnitId);
        // A missing prefab registers nothing, so StartCutIn later skips that id.
        if(!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(unitPrefab))
        {
            var unit = Instantiate(unitPrefab, UIUnitContainer.transform);
            // Adding the same id twice throws from Dictionary.Add.
            UIUnits.Add(mstUnitId, unit.GetComponent<RectTransform>());
            unit.SetActive(false);
        }
        defaultBgPos = Background.transform.localPosition;
        CutInContainer.gameObject.SetActive(false);
        return Unit.Default;
    }

    public void EnqueueCutIn(int mstUnitId)
    {
        CutInQueue.Enqueue(mstUnitId);
    }

    public async UniTask<Unit> StartCutIn(int mstUnitId)
    {
        if(!UIUnits.ContainsKey(mstUnitId))
            return Unit.Default;

        CutInContainer.gameObject.SetActive(true);
        IsPlaying = true;

        Background.transform.localPosition = defaultBgPos;
        UIUnitContainer.transform.localPosition = DefaultUnitPos.transform.localPosition;
        foreach(var pair in UIUnits)
            pair.Value.gameObject.SetActive(false);

        CutInContainer.transform.DOScaleX(1, 0.2f);
        Background.transform.DOLocalMoveY(2600, 2f);

        UIUnits[mstUnitId].gameObject.SetActive(true);
        // The target adds the unit's bottom-to-pivot distance: height 1000 with pivot.y 0.5 gives
        // -750 + 500 = -250, and the exit below gives -2000 + 500 = -1500.
        await UIUnitContainer.transform
            .DOLocalMoveY(-750 + UIUnits[mstUnitId].rect.height * UIUnits[mstUnitId].pivot.y, 0.6f)
            .SetEase(Ease.OutQuart);

        await UniTask.Delay(400);

        await UIUnitContainer.transform
            .DOLocalMoveY(-2000 + UIUnits[mstUnitId].rect.height * UIUnits[mstUnitId].pivot.y, 0.6f)
            .SetEase(Ease.InQuart);

        await CutInContainer.transform.DOScaleX(0, 0.2f);
        CutInContainer.gameObject.SetActive(false);
        IsPlaying = false;

        return Unit.Default;
    }

    void Update() 
    {
        // StartCutIn sets IsPlaying before its first await, so the next frame waits; an unprepared
        // id returns at once and frees the queue.
        if(CutInQueue.Count > 0 && !IsPlaying)
            StartCutIn(CutInQueue.Dequeue()).Forget();
    }



}
