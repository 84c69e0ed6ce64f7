/*
 * Returns at once for every BattleFlag entry, so that tutorial shows only its text.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Veldarex.Ixveto.Utility;
using Sirenix.Utilities;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class BattleTutorial
{
    public async UniTask<Unit> FlagTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        return Unit.Default;
    }
}
