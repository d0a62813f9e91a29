/*
 * A single persistent MonoBehaviour runs callbacks after Unity yield instructions or every frame
 * for a while. A second instance destroys its own GameObject. All coroutines run on the surviving
 * instance, so they stop if it is disabled or destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class BasicCoroutineHandler : MonoBehaviour
{
    public static BasicCoroutineHandler Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    public void WaitForFixedUpdate(Action callback)
    {    
        StartCoroutine(WaitingCoroutines(new WaitForFixedUpdate(), callback));
    }
    
    public void WaitForSeconds(float time, Action callback)
    {    
        StartCoroutine(WaitingCoroutines(new WaitForSeconds(time), callback));
    }
    
    public void WaitForEndOfFrame(Action callback)
    {    
        StartCoroutine(WaitingCoroutines(new WaitForEndOfFrame(), callback));
    }

    private IEnumerator WaitingCoroutines<T>(T yieldType, Action callback) where T: YieldInstruction
    {
        yield return yieldType;
        callback?.Invoke();
    }
    
    /// <summary>
    /// Waits one frame before the first check and adds deltaTime each frame. The callback therefore
    /// runs at least once, and completion fires after the first false.
    /// </summary>
    IEnumerator UpdateWhile(CustomUpdateDelegate callback, Action onCompletedCallback = null) {
        float timeElapsed = 0f;
       
        do {
            yield return null;

            timeElapsed += Time.deltaTime;
            
        } while (callback.Invoke(timeElapsed));
       
        onCompletedCallback?.Invoke();
    }

    //If the return is true then the cycle continues 
    public void WaitUntil(CustomWaitDelegate callback, Action onCompletedCallback = null) {
        StartCoroutine(UpdateWhile(
            delegate(float time) {
                return callback.Invoke();
                }, () => {
                   
                    onCompletedCallback?.Invoke();
                }));
    }

    /// <summary>
    /// The callback gets elapsed time clamped to sec, so its last call receives exactly sec. For
    /// sec = 1 with frames at 0.6 and 1.1 s, it receives 0.6 and then 1.0, and completion follows.
    /// </summary>
    public void UpdateForSeconds(float sec, Action<float> callback, Action onCompletedCallback = null) {
        StartCoroutine(
            UpdateWhile(delegate(float timeElapsed) {
                callback.Invoke(Mathf.Clamp(timeElapsed, 0, sec));
                return timeElapsed < sec;
            }, onCompletedCallback));
    }
}
