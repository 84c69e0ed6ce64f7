/*
 * A list node that records which mini-game scene it stands for and shows a frame while selected.
 * Initialize stores the settings and hides the frame, and UpdateSelected toggles it.
 */
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiMiniGameNode : UiNodeBase
{
    [SerializeField]
    public GameObject SelectedFlameObj;

    [SerializeField]
    public Button Button;

    public class Params
    {
        /// <summary>
        /// Defaults to IsogeMikochi when the caller sets no scene.
        /// </summary>
        public Name MiniGameSceneName = Name.IsogeMikochi;
    }

    /// <summary>
    /// ノードを設定
    /// </summary>
    /// <param name="nodeInfo">ノードに設定する情報</param>
    public async Cysharp.Threading.Tasks.UniTask<UniRx.Unit> Initialize(
        Params nodeInfo
    )
    {
        NodeInfo = nodeInfo;

        SelectedFlameObj.SetActive(false);

        return UniRx.Unit.Default;
    }

    public async Cysharp.Threading.Tasks.UniTask<UniRx.Unit> UpdateSelected(bool selected)
    {
        SelectedFlameObj.SetActive(selected);
        return UniRx.Unit.Default;
    }

    public Params NodeInfo { get; private set; }
}
