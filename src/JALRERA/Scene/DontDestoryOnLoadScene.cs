/*
 * Keeps each listed object alive across scene loads, then unloads the DontDestroyOnLoad scene, so
 * only those objects remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using JALRERA.Manager;

namespace JALRERA.Scene
{
    public class DontDestoryOnLoadScene : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> _dontDestroyObjects = null;

        void Start()
        {
            _dontDestroyObjects.ForEach(DontDestroyOnLoad);
            UIManager.UnloadSceneAsObservable(JALRERA.Utility.SceneName.DontDestroyOnLoad).Subscribe();
        }
    }
}
