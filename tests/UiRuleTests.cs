/*
 * Checks the season progress bar and the AnimationScript and AnimationData tweening tool. Parts
 * collects the Image objects directly under a named object, including inactive ones. The season
 * test starts the game with stage 1 stored, then drives SeasonManager and checks the bar's layout,
 * its fill animation and its reset. The animation tests build an AnimationScript on a new object
 * with a curve from (0,0) to (1,1). They either step one AnimationData by hand in 0.25 s steps
 * with UpdateAnimTime or let the host run frames.
 */
using System.Collections.Generic;
using System.Linq;
using GameUI;
using ToolScripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules of the season bar and of the tool that animates the UI.
/// </summary>
public class UiRuleTests : GameTest
{
    /// <summary>
    /// Matching the parent's name keeps images nested inside a part from being counted.
    /// </summary>
    private static List<Image> Parts(string parent) =>
        Find<Transform>(parent).GetComponentsInChildren<Image>(true).Where(i => i.transform.parent.name == parent).ToList();

    [Fact]
    public void TheSeasonBarLaysOutOnePartAStageAndFillsAndClears()
    {
        // Stage 1 is stored before start, so one part is already filled when the bar is built.
        PlayerPrefs.SetInt("CurrentStage", 1);
        Start("wait 4");
        var bar = Find<ProgressBarScript>("seasonBar");

        // Three stages on 400 px: parts of 400 / 3 × 0.825 = 110 with gaps of 20, padded by
        // (20 + the 10 left over) / 2.
        var empty = Find<HorizontalLayoutGroup>("emptyBars");
        Assert.Equal((15, 20f), (empty.padding.left, empty.spacing));
        Assert.All(Parts("emptyBars"), part => Assert.Equal(110, part.rectTransform.sizeDelta.x, 3));
        Assert.Equal(3, Parts("emptyBars").Count);
        // With stage 1 reached, exactly one filled part exists and it is fully filled.
        Assert.Equal(new[] { 1f }, Parts("filledBars").Select(part => part.fillAmount));

        // A won race adds a second filled part. It is about half full after 0.5 s and complete by
        // 1.1 s, so the fill takes about a second.
        SeasonManager.Instance.RaceFinished(true);
        Run("wait 0.5");
        Assert.True(bar.FillAnimRunning);
        Assert.Equal(0.5, Parts("filledBars")[1].fillAmount, 0.05);
        Run("wait 0.6");
        Assert.False(bar.FillAnimRunning);
        Assert.Equal(new[] { 1f, 1f }, Parts("filledBars").Select(part => part.fillAmount));

        // Failing the season removes every filled part but keeps all three empty ones.
        SeasonManager.Instance.FailSeason();
        Run("wait 0.1");
        Assert.Empty(Parts("filledBars"));
        Assert.Equal(3, Parts("emptyBars").Count);
    }

    private static AnimationData Animation(LoopType loop, AnimationData data)
    {
        var script = new GameObject("animated").AddComponent<AnimationScript>();
        // Both keyframes have flat tangents, so the curve eases as 3t² − 2t³.
        script.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        script.loopType = loop;
        data.transform = script.transform;
        script.animations = new List<AnimationData> { data };
        // The data is initialized only after its transform and the script's list are set.
        data.Init(script, false);
        return data;
    }

    [Fact]
    public void PingPongHoldsEachEndForItsDelayAndCallsBackAtEachEnd()
    {
        Start();
        int started = 0, finished = 0;
        var data = Animation(LoopType.PingPong, new AnimationData
        {
            animationType = AnimationType.Move, destValue = new Vector3(4, 0, 0), delayOnStart = 0.5f, delayOnFinish = 0.5f
        });
        data.onAnimationStarted = () => started++;
        data.onAnimationFinished = () => finished++;

        // There are 18 steps of 0.25 s, 4.5 s in all. This covers the 0.5 s start hold, 1 s out,
        // the 0.5 s end hold, 1 s back and part of the next hold.
        var trace = new List<(float x, int started, int finished)>();
        for (int i = 0; i < 18; i++)
        {
            data.UpdateAnimTime(0.25f);
            trace.Add((data.transform.localPosition.x, started, finished));
        }

        // Held at the start for 0.5 s, then 0 to 4 in 1 s along the eased curve.
        Assert.Equal((0f, 0, 0), trace[1]);
        int end = trace.FindIndex(t => t.finished == 1);
        Assert.Equal((4f, 1), (trace[end].x, trace[end].started));
        // At 0, 0.25, 0.5 and 0.75 s into the move, 4 × (3t² − 2t³) gives 0, 0.625, 2 and 3.375.
        Assert.Equal(new[] { 0f, 0.625f, 2, 3.375f }, trace.Take(end).Where(t => t.started == 1).Select(t => t.x).Distinct());
        // Held at the end for 0.5 s, then back to 0 in 1 s, and held again before the next start.
        Assert.Equal(4f, trace[end + 2].x);
        int back = trace.FindIndex(t => t.finished == 2);
        Assert.Equal(new[] { 4f, 3.375f, 2, 0.625f, 0 }, trace.Skip(end).Take(back - end + 1).Select(t => t.x).Distinct());
        // Two steps after the return the object is still at 0 and the start callback has fired
        // only once.
        Assert.Equal((0f, 1), (trace[back + 2].x, trace[back + 2].started));
    }

    [Fact]
    public void AnIncrementalLoopGoesOnFromWhereThePassEnded()
    {
        Start();
        var data = Animation(LoopType.Loop, new AnimationData
        {
            animationType = AnimationType.Rotate, destValue = new Vector3(0, 0, 270), incremental = true
        });
        // Each finish records that pass's start and end z.
        var passes = new List<(float, float)>();
        data.onAnimationFinished = () => passes.Add((data.startValue.z, data.destValue.z));
        for (int i = 0; i < 30; i++)
            data.UpdateAnimTime(0.25f);

        // Each pass starts at the last end (kept within a turn) and goes 270 further.
        Assert.Equal(new[] { (0f, 270f), (270f, 540f), (180f, 450f) }, passes.Take(3));
        // After 7.5 s the destination is still 270 ahead of the start. The third pass shows the
        // wrap: the end of 540 is kept within a turn as a start of 180.
        Assert.Equal(data.startValue.z + 270, data.destValue.z);
    }

    [Fact]
    public void AStepCallbackFiresOnceForEachAnimationThatCrossesIt()
    {
        Start();
        var script = new GameObject("animated").AddComponent<AnimationScript>();
        script.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        script.speedFactor = 5;
        script.animations = new List<AnimationData>
        {
            new AnimationData { transform = script.transform, animationType = AnimationType.Scale, destValue = Vector3.one },
            new AnimationData { transform = new GameObject("second").transform, animationType = AnimationType.Scale, destValue = Vector3.one }
        };
        var crossed = new List<int>();
        // The callback gets the index of each animation that passes 0.55 of its run, and the test
        // expects 0 and then 1.
        script.OnAnimationStep(0.55f, crossed.Add);
        // A step at 0 never calls back, because no -1 is expected in crossed.
        script.OnAnimationStep(0f, index => crossed.Add(-1));
        int finished = 0;
        script.animations[0].onAnimationFinished = () => finished++;

        // Played once, each rests at its end, having called back once.
        Host.RunFrames(30);
        Assert.Equal(new[] { 0, 1 }, crossed);
        Assert.Equal(Vector3.one, script.transform.localScale);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void TwoPhysicsAnimationsOfOneObjectMoveItsOneBody()
    {
        Start();
        var script = new GameObject("animated").AddComponent<AnimationScript>();
        script.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        // The test adds no Rigidbody itself, yet one is on the object after the frames and it is
        // kinematic.
        script.animatePhysics = true;
        script.speedFactor = 5;
        script.animations = new List<AnimationData>
        {
            new AnimationData { transform = script.transform, animationType = AnimationType.Move, destValue = new Vector3(4, 0, 0) },
            new AnimationData { transform = script.transform, animationType = AnimationType.Rotate, destValue = new Vector3(0, 0, 90) }
        };

        Host.RunFrames(30);
        // The move and the rotation both reach their ends on the same body.
        Assert.Equal((4f, 90f), (script.transform.position.x, script.transform.eulerAngles.z));
        Assert.True(script.GetComponent<Rigidbody>().isKinematic);
    }
}
