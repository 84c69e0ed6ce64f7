/*
 * Applies saved volume levels to the AudioMixer's exposed parameters after waiting 100 ms.
 */
using UnityEngine;
using UnityEngine.Audio;
using UniRx;
using Cysharp.Threading.Tasks;
public class MixerManager : SingletonMonoBehaviour<MixerManager>
{
    [SerializeField]
    public AudioMixer Mixer;
    private SaveDataManager _saveDataManager;
    public async UniTask<Unit> LoadVolToMixer(UsrSaveData savedata)
    {
        await UniTask.Delay(100, false, PlayerLoopTiming.Update);
        // Each level goes through vol³ × 0.08, so a level of 5 gives 10. Bgm then subtracts 7, and
        // SE and Voice subtract 1.
        Mixer.SetFloat("Master", Mathf.Pow(savedata.VolMst, 3) * 0.08f);
        Mixer.SetFloat("Bgm", Mathf.Pow(savedata.VolBgm, 3) * 0.08f - 7f);
        Mixer.SetFloat("SE", Mathf.Pow(savedata.VolSe, 3) * 0.08f - 1f);
        Mixer.SetFloat("Voice", Mathf.Pow(savedata.VolVc, 3) * 0.08f - 1f);
        return Unit.Default;
    }

}
