/*
 * Plays a bonus-level intro. StartLoading activates the object and grows loadingBar from zero to
 * its authored width, then runs the callback. Meanwhile two AnimationScript components, added at
 * run time, pop in the bonus title and slide the level text up from below. English animates each
 * letter in bonusLetters and moves levelText; other languages use bonusTextForeign and
 * levelTextForeign instead. _isCurrentLanguageEnglish must be set before both CreateAnimation
 * methods run, since both read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameUI;
using ToolScripts;
using UnityEngine;

public class BonusLoadingUi : MonoBehaviour
{
    public RectTransform loadingBar;
    public float animationSpeed = 2;

    private float loadingTime = 2;

    /// <summary>
    /// Cached from the bar's authored size; fullWidth is the width the bar grows to.
    /// </summary>
    private float fullWidth;
    private float height;
    public List<Transform> bonusLetters;
    public AnimationCurve bonusAnimCurve;
    public RectTransform levelText;

    public RectTransform bonusTextForeign;
    public RectTransform levelTextForeign;

    private bool _isCurrentLanguageEnglish;

    private void Awake()
    {
        fullWidth = loadingBar.sizeDelta.x;
        height = loadingBar.sizeDelta.y;
    }

    public void StartLoading(Action callback)
    {
        // Activating first matters because Unity does not start coroutines on an inactive object.
        // On a first activation it also runs Awake, so fullWidth and height are cached before they
        // are used.
        gameObject.SetActive(true);

        loadingBar.sizeDelta = new Vector2(0, height);
        StartCoroutine(LoadingBarFilling(callback));

        _isCurrentLanguageEnglish = MultiLanguageControl.Instance.CurrentLanguage == Languages.EN;
        bonusTextForeign.gameObject.SetActive(!_isCurrentLanguageEnglish);
        levelTextForeign.gameObject.SetActive(!_isCurrentLanguageEnglish);
        levelText.gameObject.SetActive(_isCurrentLanguageEnglish);

        CreateAnimationForBonusText();
        CreateAnimationForLevelText();
    }

    private IEnumerator LoadingBarFilling(Action callback)
    {
        var time = loadingTime;
        while (true)
        {
            time -= Time.deltaTime;
            // Mathf.Lerp clamps its fraction to 0..1. With loadingTime 2, the bar reaches
            // fullWidth after about one second and holds there until the two seconds are up.
            loadingBar.sizeDelta = new Vector2(Mathf.Lerp(0, fullWidth, loadingTime - time), height);

            if (time <= 0)
            {
                break;
            }

            yield return null;
        }

        // Runs once, on the frame the countdown reaches zero; a null callback is skipped.
        callback?.Invoke();
    }

    private void CreateAnimationForBonusText()
    {
        var animScript = gameObject.AddComponent<AnimationScript>();
        animScript.animationCurve = bonusAnimCurve;

        animScript.loopType = LoopType.Once;
        // Foreign text scales in at half speed, e.g. animationSpeed 2 gives 1.
        animScript.speedFactor = _isCurrentLanguageEnglish ? animationSpeed : animationSpeed / 2;
        animScript.animatePhysics = false;

        List<AnimationData> animationDatas = new List<AnimationData>();
        if (_isCurrentLanguageEnglish)
        {
            for (int i = 0; i < bonusLetters.Count; i++)
            {
                var data = new AnimationData
                {
                    transform = bonusLetters[i],
                    animationType = AnimationType.Scale,
                    startValue = Vector3.zero,
                    destValue = Vector3.one,
                    localSpace = true,
                    delayOnStart = i * 0.5f + 0.2f
                };
                animationDatas.Add(data);
            }
        }
        else
        {
            bonusTextForeign.localScale = Vector3.zero;
            var data = new AnimationData
            {
                transform = bonusTextForeign,
                animationType = AnimationType.Scale,
                startValue = Vector3.zero,
                destValue = Vector3.one,
                localSpace = true,
                delayOnStart = 0.2f
            };
            animationDatas.Add(data);
        }

        animScript.animations = animationDatas;
    }

    private void CreateAnimationForLevelText()
    {
        // Captured before any text is moved, and used as the destination for both variants, so the
        // foreign text also ends at levelText's authored position.
        var endPos = levelText.position;
        // orthographicSize is half the camera's view height, so the start sits 1.1 half-heights
        // below this object, e.g. size 5 puts it 5.5 units down.
        var startPos = transform.position - UiManagerNew.Instance.uiCamera.orthographicSize * 1.1f * Vector3.up;
        // Only the variant that is shown is moved there, so the other keeps its authored position.
        (_isCurrentLanguageEnglish ? levelText : levelTextForeign).position = startPos;

        var animScript = gameObject.AddComponent<AnimationScript>();
        animScript.animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        animScript.loopType = LoopType.Once;
        // English slides at 1.5 times animationSpeed (3 for the default 2), other languages at
        // animationSpeed.
        animScript.speedFactor = (_isCurrentLanguageEnglish ? 1.5f : 1) * animationSpeed;
        animScript.animatePhysics = false;

        var animationDatas = new List<AnimationData>
        {
            new AnimationData
            {
                transform =_isCurrentLanguageEnglish?levelText:levelTextForeign,
                animationType = AnimationType.Move,
                localSpace = false,
                startValue = startPos,
                destValue = endPos,
                delayOnStart = _isCurrentLanguageEnglish ? 4 : 1.5f
            }
        };

        animScript.animations = animationDatas;
    }
}
