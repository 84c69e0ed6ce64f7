/*
 * Holds a per-obstacle damage amount, serialized with a default of 1.
 */
using UnityEngine;

public class RunMikoObstacle : MonoBehaviour
{
    [SerializeField]
    public int Damage = 1;
}
