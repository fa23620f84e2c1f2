/*
 * Instance lazily finds an existing T, never creating one, runs its one-time Init and caches it;
 * if none is found it logs an error and returns null.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviourWithInit where T : MonoBehaviourWithInit
{
    protected static T instance;

    public static T Instance {
        get {
            if (instance == null)
            {
                // インスタンスが存在しない場合、新規作成しない。
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null)
                {
                    // どうしても作れない
                    Debug.LogError(typeof(T) + " is nothing");
                }
                else
                {
                    instance.InitIfNeeded();
                }
            }
            

            return instance;
        }
    }

    protected sealed override void Awake()
    {
        // Any copy other than the cached instance only logs the duplicate and is not destroyed.
        if (this == Instance)
        {
            return;
        }
        else
        {
            Debug.LogError(typeof(T) + " is duplicated");
        }
    }
}
