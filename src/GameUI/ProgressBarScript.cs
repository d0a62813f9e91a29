/*
 * Draws a season progress bar as two rows: one empty segment per stage under emptyBarParent, and
 * one filled segment per completed stage under filledBarParent. Both rows are laid out by
 * HorizontalLayoutGroups that share padding and spacing. SeasonManager and GameManager events
 * rebuild the rows, and a completed stage adds one segment animated through BasicCoroutineHandler
 * while FillAnimRunning is true. Every rebuild clears that flag, which also stops a running fill;
 * FinishUi reads the flag and GetCurrentBarPosition.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI
{
    public class ProgressBarScript : MonoBehaviour
    {
        /// <summary>
        /// Holds only filled segments. Its count is the completed-stage count that
        /// SetStageCountInSeason preserves and GetCurrentBarPosition reads.
        /// </summary>
        private readonly List<RectTransform> _activeBars = new List<RectTransform>();
        private readonly List<RectTransform> _activeEmptyBars = new List<RectTransform>();

        private int _stageCountInSeason;
        private int _completedLevelCount;

        public RectTransform emptyBarParent, filledBarParent;

        public Image progressBarBg;

        public Sprite progressBarPartSprite;

        private HorizontalLayoutGroup _filledProgressBarLayout, _emptyProgressBarLayout;

        public TextMeshProUGUI currentLevelText, nextLevelText;

        public bool FillAnimRunning { get; private set; }

        [Range(0.5f, 3f)]
        public float barFillSpeed = 1f;
        public System.Action onFillAnimCompleted;

        private float _totalBarWidth;
        private float _barWidth, _gapBetweenBars;

        private bool _checkForStageAndSeasonAfterAnim;

        public AnimationCurve fillBarAnimationCurve;

        private void Awake()
        {
            _filledProgressBarLayout = filledBarParent.GetComponent<HorizontalLayoutGroup>();
            _emptyProgressBarLayout = emptyBarParent.GetComponent<HorizontalLayoutGroup>();
        }

        private void Start()
        {
            _totalBarWidth = progressBarBg.rectTransform.sizeDelta.x;

            GameManager.LoadingFinishedEvent += OnGameLoaded;
            SeasonManager.Instance.OnSeasonCompleted += OnSeasonCompleted;
            SeasonManager.Instance.OnSeasonFailed += OnSeasonFailed;
            SeasonManager.Instance.OnStageCompleted += OnStageCompleted;
        }

        private void OnGameLoaded()
        {
            SetStageCountInSeason(SeasonManager.Instance.StageCountInCurrentSeason);
            SetCompletedLevelCount(SeasonManager.CurrentStage);

            UpdateSeasonTexts();
        }

        private void OnDestroy()
        {
            GameManager.LoadingFinishedEvent -= OnGameLoaded;
            SeasonManager.Instance.OnSeasonCompleted -= OnSeasonCompleted;
            SeasonManager.Instance.OnSeasonFailed -= OnSeasonFailed;
            SeasonManager.Instance.OnStageCompleted -= OnStageCompleted;
        }

        private void OnSeasonCompleted(int season)
        {
            SetStageCountInSeason(SeasonManager.Instance.StageCountInCurrentSeason);
            SetCompletedLevelCount(SeasonManager.CurrentStage);

            UpdateSeasonTexts();
        }

        private void OnStageCompleted(int stage)
        {
            IncreaseCompletedStageCount();
        }

        private void OnSeasonFailed(int season)
        {
            ClearAllBars();
        }

        private void SetCompletedLevelCount(int value)
        {
            FillAnimRunning = false;
            _completedLevelCount = value;

            ClearAllBars();

            // Each rebuild starts from ClearAllBars, which lays out the full set of empty segments
            // first; then value fully filled ones are added.
            for (int i = 0; i < _completedLevelCount; i++)
            {
                var barPart = CreateNewBarPart(true);
                barPart.fillAmount = 1f;
            }
        }

        public void SetStageCountInSeason(int value)
        {
            // Since the field starts at 0, passing 0 first returns here and never divides by zero.
            if (value == _stageCountInSeason) return;

            _stageCountInSeason = value;

            // Segment width grows with stage count. With total 1000 and 4 stages, the bar is 250 ×
            // 0.85 = 212.5 and the gap is 37.5, so the leftover is 0 and the left padding is
            // (int)18.75 = 18.
            _barWidth = _totalBarWidth / _stageCountInSeason * (0.75f + _stageCountInSeason * 0.025f);
            _gapBetweenBars = _totalBarWidth / _stageCountInSeason * 0.15f;

            var restPixels = _totalBarWidth - (_barWidth + _gapBetweenBars) * _stageCountInSeason;

            _filledProgressBarLayout.padding = _emptyProgressBarLayout.padding = new RectOffset((int)((_gapBetweenBars + restPixels) * .5f), 0, 0, 0);
            _filledProgressBarLayout.spacing = _emptyProgressBarLayout.spacing = _gapBetweenBars;

            // Keeps the filled count across the resize by rebuilding that many full segments at
            // the new width.
            int beforeCount = _activeBars.Count;
            ClearAllBars();

            for (int i = 0; i < beforeCount; i++)
            {
                var barPart = CreateNewBarPart(true);
                barPart.fillAmount = 1f;
            }
        }

        public Vector2 GetCurrentBarPosition()
        {
            // With no filled segments, x is the background's left edge plus the layout's left
            // padding, divided by 100. Otherwise the (1, 0.5) pivot makes position the newest
            // segment's right edge, and half a gap divided by 100 is added to it.
            if (_activeBars.Count <= 0)
                return Vector2.right * (-progressBarBg.rectTransform.sizeDelta.x * .5f + _emptyProgressBarLayout.padding.left) / 100f;
            else
                return (Vector2)_activeBars[_activeBars.Count - 1].position + Vector2.right * _gapBetweenBars * .5f / 100f;
        }

        public void IncreaseCompletedStageCount()
        {
            var newBar = CreateNewBarPart(true);
            newBar.fillAmount = 0f;

            FillAnimRunning = true;

            // The duration is 1 / barFillSpeed and the curve input is time × barFillSpeed, so the
            // two scale together: a speed of 2 gives a 0.5 duration and doubles the input rate.
            BasicCoroutineHandler.Instance.UpdateForSeconds(1f / barFillSpeed, (time) =>
            {
                // A rebuild during the fill sets FillAnimRunning to false, and after that these
                // updates stop writing to the segment that ClearAllBars destroyed.
                if (!FillAnimRunning)
                    return;

                newBar.fillAmount = fillBarAnimationCurve.Evaluate(time * barFillSpeed);
            }, () =>
            {
                FillAnimRunning = false;

                onFillAnimCompleted?.Invoke();

                if (_checkForStageAndSeasonAfterAnim)
                {
                    CheckForStageAndSeasonData();
                }
            });
        }

        private void CheckForStageAndSeasonData()
        {
            ClearAllBars();

            // Rebuilds one filled segment per SeasonManager.CurrentStage. A new Image's fillAmount
            // defaults to 1, so these show full.
            for (int i = 0; i < SeasonManager.CurrentStage; i++)
            {
                CreateNewBarPart(true);

            }
            
            UpdateSeasonTexts();

            _checkForStageAndSeasonAfterAnim = false;
        }

        private void ClearAllBars()
        {
            FillAnimRunning = false;
            // Unity's Destroy takes effect at the end of the frame, so looping over the children
            // here skips none, and the new empty segments can be added at once.
            foreach (Transform item in filledBarParent.transform)
            {
                Destroy(item.gameObject);
            }

            foreach (Transform item in emptyBarParent.transform)
            {
                Destroy(item.gameObject);
            }

            for (int i = 0; i < _stageCountInSeason; i++)
            {
                CreateNewBarPart(false).fillAmount = 1f;
            }


            // The lists are emptied after the empty segments are created. So _activeEmptyBars ends
            // up empty, and _activeBars restarts at 0 for the callers that add filled segments
            // next.
            _activeBars.Clear();
            _activeEmptyBars.Clear();

            UpdateSeasonTexts();
        }

        private void UpdateSeasonTexts()
        {
            currentLevelText.text = string.Format("{0}", SeasonManager.CurrentSeason);
            nextLevelText.text = string.Format("{0}", SeasonManager.CurrentSeason + 1);
        }

        private Image CreateNewBarPart(bool filledBar)
        {
            var barPart = new GameObject("ProgressBarPart" + _activeBars.Count, typeof(Image)).GetComponent<RectTransform>();
            barPart.SetParent(filledBar ? filledBarParent : emptyBarParent, false);
            barPart.pivot = new Vector2(1f, 0.5f);

            if (filledBar)
                _activeBars.Add(barPart);
            else
                _activeEmptyBars.Add(barPart);

            var barPartImage = barPart.GetComponent<Image>();
            barPartImage.sprite = progressBarPartSprite;
            barPartImage.SetNativeSize();
            // SetNativeSize takes the sprite's height, then the width is set to _barWidth, so
            // segments created before SetStageCountInSeason has run have width 0.
            barPartImage.rectTransform.sizeDelta = new Vector2(_barWidth, barPartImage.rectTransform.sizeDelta.y);

            barPartImage.color = filledBar ? new Color32(253, 152, 39, 255) : new Color32(161, 191, 208, 255);
            barPartImage.type = Image.Type.Filled;
            barPartImage.fillMethod = Image.FillMethod.Horizontal;
            // Horizontal fill from the left makes the segment grow rightward as fillAmount goes
            // from 0 to 1 during the animation.
            barPartImage.fillOrigin = (int)Image.OriginHorizontal.Left;

            return barPartImage;
        }

    }
}
