/*
 * Loads the sprite named "AuraIcon_" plus the aura's enum name from Resources into the icon image.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AuraIcon : MonoBehaviour
{
    [SerializeField]
    public Image AuraIconImage;

    public async UniTask<Unit> LoadAndInstantiateIcon(Enums.Aura aura)
    {
        Sprite loadingImage = Resources.Load<Sprite>(Const.RESOURCE_UI_AURAICON_DIR + "AuraIcon_" + aura.ToString());
        // A missing sprite leaves the image unchanged, and it is never enabled.
        if (loadingImage != null)
        {
            this.AuraIconImage.sprite = loadingImage;
            this.AuraIconImage.enabled = true;
        }

        return Unit.Default;
    }
}
