/*
 * Scene-wide singleton exposing an overlay panel and a main UI panel.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;



public class UIManager : SingletonMonoBehaviour<UIManager>
{
    public GameObject UIPanelOverlay;
    public GameObject UIPanel;
}
