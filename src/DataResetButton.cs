/*
 * Wires a button that replaces the save data with a fresh new-user record, writes it, and
 * refreshes the title screen.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class DataResetButton : MonoBehaviour
{
    public Button resetButton;

    // Start is called before the first frame update
    void Start()
    {
        resetButton.onClick.AddListener(Reset);
    }

    private void Reset()
    {
        SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData = SaveDataModel.GetNewUserData();
        // The write is not awaited, so the refresh below runs while saving may still be in
        // progress.
        SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();

        SingletonMonoBehaviour<TitleScript>.Instance.RefreshSavedataForDebug();
    }

    void Update()
    {
        
    }
}
