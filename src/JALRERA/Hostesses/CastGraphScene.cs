/*
 * Opens the cast chart list when the scene starts. When the list begins closing, this scene is
 * unloaded with a 0.25-second animation, so closing the list also leaves the scene.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// キャストチャートシーン.
    /// </summary>
    public class CastGraphScene : UI.BaseScene
    {
        private void Start()
        {
            // キャストチャート一覧を表示.
            CastGraphList.ShowContentsAsObservable().Subscribe(liset =>
            {
                // 閉じ始めのコールバック登録.
                liset.OnCloseStart += () =>
                {
                    Manager.UIManager.UnloadSceneAnimateAsObservable("", 0.25f).Subscribe();
                };
            });
        }
    }
}
