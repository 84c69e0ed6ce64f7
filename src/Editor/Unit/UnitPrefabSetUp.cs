/*
 * Two setup entry points call one shared asynchronous initial setup, differing only in the
 * withReAddBuffIcon flag they pass.
 */
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UniRx;

public class UnitPrefabSetUp : MonoBehaviour
{
    /// <summary>
    /// Unit resource folder path, formed by putting Assets/Resources/ in front of the constant.
    /// </summary>
    private readonly string dirPath = "Assets/Resources/" + Const.RESOURCE_UNIT_DIR;


    protected void InitialSetUpButton()
    {
        InitialSetUp(false);
    }
    protected void InitialSetUpButton2()
    {
        InitialSetUp(true);
    }

    /// <summary>
    /// 初期セットアップ
    /// </summary>
    public async void InitialSetUp(bool withReAddBuffIcon = false)
    {
    }
}
