/*
 * On start, opens the unit detail layer for all character and mascot units from the master data,
 * starting at the first entry.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ZukanX : MonoBehaviour
{
    [SerializeField] private GameObject X_ZukanUnitDetail;
    void Start()
    {
        List<MstUnitEntity> unitEntities = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit
            .GetCharacterAndMascot();

        // The layer is added asynchronously and not awaited, so Start returns before the layer is
        // shown.
        SingletonMonoBehaviour<Veldarex.Ixveto.Utility.UiLayerManager>.Instance.AddLayer(X_ZukanUnitDetail,new ULZukanUnitDetail.Param()
        {
            MstUnitEntities = unitEntities,
            UnitListIndex =  0
        } ).Forget();
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
