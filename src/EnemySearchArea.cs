using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ユニットが待機中に持つ「敵を探す範囲となるコライダー」を付けたオブジェクト（１つしかない）
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class EnemySearchArea : MonoBehaviour
{
    /// <summary>
    /// 探索範囲内のコライダーのリスト
    /// </summary>
    public List<Collider2D> ColliderList;

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Skip duplicates so each collider is listed once and the single Remove on exit clears it
        // fully.
        if (!ColliderList.Contains(col))
        {
            ColliderList.Add(col);
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        // Remove does nothing for a collider that entered before this list was tracking it.
        ColliderList.Remove(col);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
