/*
 * Swings an object back and forth around its Z axis between two angles. A coroutine moves it each
 * frame at a speed taken from a curve and reverses at each end. The same stepping rule is replayed
 * offline in Simulate to predict timing: CalculateFullTurnTime measures a full round trip at
 * start, and CalculateStopTime estimates how long until the swing reaches the end point matching
 * the swing part's exit direction. The child Swing component supplies that exit direction and is
 * used when simulating the jump path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Result of CalculateStopTime: the end angle to stop at, the predicted seconds to reach it, and
/// the round-trip time.
/// </summary>
public class SwingStopData
{
    public float stopAngle;
    public float stopTime;
    public float fullTurnTime;

    public SwingStopData(float angle, float time, float turnTime)
    {
        stopAngle = angle;
        stopTime = time;
        fullTurnTime = turnTime;
    }
}

public class SwingRotate : MonoBehaviour
{
    public Vector3 startEular;
    public Vector3 finishEular;
    public float speed;
    public AnimationCurve speedCurve;
    /// <summary>
    /// Either 1 or -1. 1 rotates toward startEular.z and -1 toward finishEular.z; it flips at each
    /// end of the swing.
    /// </summary>
    public int startDirection;

    private float targetAngle;

    private float fullTurnTime;

    private float swingSpeed;
    private bool isPaused;

    private Swing swingPart;


    [Range(-1f, 1f)]
    public float jumpRange;

    public Swing SwingPart
    {
        get
        {
            if (swingPart == null)
            {
                // Looked up lazily so callers that run before Start still get the child Swing.
                swingPart = GetComponentInChildren<Swing>();
            }

            return swingPart;
        }
        set
        {
            swingPart = value;
        }
    }

    void Start()
    {
        SwingPart = GetComponentInChildren<Swing>();
        

        if (startDirection == 1)
        {
            targetAngle = startEular.z;
        }
        else
        {
            targetAngle = finishEular.z;
        }

        CalculateFullTurnTime();
        StartCoroutine(Rotate());
    }

    IEnumerator Rotate()
    {
        // Angles are compared in signed form, -180 to 180. The product is positive once the angle
        // has passed the target in the current direction.
        bool loopFinished = ((GetZEuler(transform.eulerAngles) - targetAngle) * startDirection) > 0;

        while (!loopFinished)
        {
            swingSpeed = SwingSpeed(transform.eulerAngles);
            // Checked before the step, so one more step is applied after the target is passed; the
            // snap below corrects this overshoot.
            loopFinished = ((GetZEuler(transform.eulerAngles) - targetAngle) * startDirection) > 0;
            transform.eulerAngles += Vector3.forward * startDirection * swingSpeed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
            // Holds the swing still while the application is paused.
            yield return new WaitUntil(() => !isPaused);
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitUntil(() => !isPaused);
        // Snaps exactly to the end angle, also zeroing X and Y, before reversing direction and
        // swapping the target.
        transform.eulerAngles = new Vector3(0f, 0f, targetAngle);
        startDirection *= -1;
        targetAngle = targetAngle == finishEular.z ? startEular.z : finishEular.z;
        // Each half swing runs as a new coroutine; this one ends right after starting the next.
        StartCoroutine(Rotate());
    }

    public int SwingDirection()
    {
        return startDirection;
    }

    /// <summary>
    /// Returns the current angle as a fraction of whichever end angle is positive. With ends at 60
    /// and -60, an angle of -30 gives -0.5.
    /// </summary>
    public float GetSwingPosition()
    {
        float current = GetZEuler(transform.eulerAngles);
        float max = finishEular.z > 0? finishEular.z : startEular.z;
        return current / max;
    }

    private float SwingSpeed(Vector3 euler)
    {
        // Feeds the curve the angle as a fraction of startEular.z, so 0 at the centre and 1 at the
        // start end.
        float a = GetZEuler(euler) / startEular.z;
        return speedCurve.Evaluate(a) * speed;
    }

    private float GetZEuler(Vector3 euler)
    {
        // eulerAngles reports 0 to 360; this maps, for example, 350 to -10 so comparisons work on
        // both sides of zero.
        float result = euler.z;
        if (result > 180f)
        {
            result -= 360f;
        }
        return result;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        isPaused = pauseStatus;
    }

    public SwingStopData CalculateStopTime()
    {
        // A positive exit X selects the negative end angle, otherwise the positive one.
        float stopAngle = SwingPart.GetExitDirection().x > 0? GetNegativeStopPosition() : GetPositiveStopPosition();
        Vector3 currentEuler = transform.eulerAngles;
        int currentDirection = startDirection;

        float totalTime = 0f;

        // If the stop end is not the end currently being approached, the time to finish this half
        // swing is added, then the turnaround, before timing the way back.
        if (stopAngle != targetAngle)
        {
            totalTime += Simulate(currentEuler, targetAngle, currentDirection);
            currentEuler = new Vector3(0f, 0f, targetAngle);
            currentDirection *= -1;
        }

        totalTime += Simulate(currentEuler, stopAngle, currentDirection);

        return new SwingStopData(stopAngle, totalTime, fullTurnTime);
    }

  
    /// <summary>
    /// Replays the Rotate stepping without moving anything, using the current frame's
    /// Time.deltaTime as a fixed step and summing the steps. It also overwrites the swingSpeed
    /// field.
    /// </summary>
    private float Simulate(Vector3 currentEuler, float targetAngle, int currentDirection)
    {
        float stopTime = 0f;

        bool loopFinished = ((GetZEuler(currentEuler) - targetAngle) * currentDirection) > 0;

        while (!loopFinished)
        {
            swingSpeed = SwingSpeed(currentEuler);
            loopFinished = ((GetZEuler(currentEuler) - targetAngle) * currentDirection) > 0;
            currentEuler += Vector3.forward * currentDirection * swingSpeed * Time.deltaTime;
            stopTime += Time.deltaTime;


        }
        return stopTime;
    }

    private void CalculateFullTurnTime()
    {
        // The first leg runs from the opposite end to the current target and the second leg back
        // again. Their sum is one full round trip.
        int direction = 0;
        Vector3 eulerAngle = Vector3.zero;
        float targetAngle = this.targetAngle;
        
        if (targetAngle == finishEular.z)
        {
            eulerAngle = startEular;
            direction = -1;
        }
        else
        {
            eulerAngle = finishEular;
            direction = 1;
        }

        // Added with +=, so this relies on being called only once, from Start.
        fullTurnTime += Simulate(eulerAngle, targetAngle, direction);

        if (targetAngle == finishEular.z)
        {
            eulerAngle = finishEular;
            direction = 1;
            targetAngle = startEular.z;
        }
        else
        {
            eulerAngle = startEular;
            direction = -1;
            targetAngle = finishEular.z;
        }

        fullTurnTime += Simulate(eulerAngle, targetAngle, direction);
    }

    private float GetNegativeStopPosition()
    {
        return startEular.z < 0f ? startEular.z : finishEular.z;
    }

    private float GetPositiveStopPosition()
    {
        return startEular.z > 0f ? startEular.z : finishEular.z;
    }

    /// <summary>
    /// Stores the simulated path from the jump position, then resets the simulation player so it
    /// does not stay at the simulated pose.
    /// </summary>
    public void CalculateJumpPath()
    {
        jumpPath = PhysicsSimulation.Instance.SwingSimulation(GetJumpPosition(), SwingPart);
        PhysicsSimulation.Instance.ResetPlayer();
    }

    public void ResetPath()
    {
        jumpPath.Clear();
    }

    

    private Vector3 GetJumpPosition()
    {
        // The offset is rotated about Z by jumpRange * 180 degrees. At jumpRange 1 it flips to
        // (0.3, 0.5, 0) relative to the swing part.
        Vector3 jumpOffset = new Vector3(-0.3f, -0.5f, 0f);            
        return SwingPart.transform.position + (Quaternion.Euler(0f, 0f, jumpRange * 180f) * jumpOffset);
    }

    List<Vector3> jumpPath = new List<Vector3>();

    void OnDrawGizmos()
    {

    }
}
