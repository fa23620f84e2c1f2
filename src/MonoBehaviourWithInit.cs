/*
 * Runs Init at most once per object; the flag is set after Init returns, so an Init that throws
 * runs again next call.
 */
using UnityEngine;

public class MonoBehaviourWithInit : MonoBehaviour
{
    private bool _isInitialized;

    public void InitIfNeeded()
    {
        if (_isInitialized)
            return;
        Init();
        _isInitialized = true;
    }

    protected virtual void Init() { }

    /// <summary>
    /// シングルトンクラスにするなら Awake は抜かしてはいけない。
    /// <see cref="SingletonMonoBehaviour{T}.Awake"/>
    /// </summary>

    protected virtual void Awake()
    {
    }
}
