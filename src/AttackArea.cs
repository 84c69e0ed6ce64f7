using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ユニットが攻撃中に持つ、攻撃範囲のコライダー
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class AttackArea : MonoBehaviour
{
    /// <summary>
    /// 範囲内のコライダーのリスト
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
