/*
 * Holds four Inspector-assigned object references for a buff display; it has no behaviour of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine.Assertions;

public class BuffIcons : MonoBehaviour
{
    [SerializeField] public GameObject SwordIcon;
    [SerializeField] public GameObject ShieldIcon;
    [SerializeField] public GameObject Up;
    [SerializeField] public GameObject Down;
}
