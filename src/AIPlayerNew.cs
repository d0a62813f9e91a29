/*
 * Drives an AI Controller's jumps from trigger colliders on layer 11. OnTriggerEnter reads each
 * trigger's TriggerInfo flags and uses hardness-weighted random rolls to decide whether to arm a
 * jump, how long to wait, and whether it is a climb or a double jump. MyUpdate counts those waits
 * down with Time.deltaTime and calls player.Jump, so it must be called every frame to make
 * progress. OnTriggerExit ends a climb. The game-started event and StopControl clear the flags,
 * and StopControl also cancels a pending second jump.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIPlayerNew : MonoBehaviour, IStopControl
{
    /// <summary>
    /// Seconds left before MyUpdate acts on an armed trigger. It only counts down while onUpdate is
    /// true, and zero or below means act at once.
    /// </summary>
    public float reactionFreezeTime;
    /// <summary>
    /// Wait between climbing jumps. It counts down only on frames where player.CanJump() is true.
    /// </summary>
    public float climbingReactionFreezeTime;
    private float climbingDelayMaxValue = 0.5f;
    private float normalJumpDelayMaxValue = 0.4f;
    private float doubleJumpDelayMinValue = 0.3f;
    private float doubleJumpDelayMaxValue = 0.6f;
    private Controller player;
    public bool onUpdate;
    /// <summary>
    /// Maps each swing trigger to the Time.timeSinceLevelLoad of its last entry, so re-entering the
    /// same swing within 10 seconds does not arm another jump.
    /// </summary>
    private Dictionary<TriggerInfo, float> triggersEntered = new Dictionary<TriggerInfo, float>();
    /// <summary>
    /// Only an exit from this object is handled, so leaving an older overlapping trigger does not
    /// cancel the newest one.
    /// </summary>
    private GameObject lastEnteredTriggerGo;
    public bool isDebug = false;
    public bool isClimbingUp;
    public bool isDoubleJumpActive;
    /// <summary>
    /// Expected range is 0 to 100 for every delay and chance roll below. SetAIHardnessLevel clamps
    /// into that range; direct assignment to this field does not.
    /// </summary>
    public float hardnessLevel;
    
    private float climbingDelayMinValue = 0.0f;
    private float normalJumpDelayMinValue = 0.0f;
    
    private bool isPerfectClimbingUp = false;
    
    public float GetHardnessLevel()
    {
        return hardnessLevel;
    }

    void Start()
    {
        player = GetComponent<Controller>();
        GameManager.GameStartedEvent += GameManager_GameStartedEvent;
        player.SetDoubleJump(false);
        
        isDebug = false;
    }

    void OnDestroy()
    {
        GameManager.GameStartedEvent -= GameManager_GameStartedEvent;
    }

    void GameManager_GameStartedEvent(Level obj)
    {
        ResetValues();
    }
    
    public void SetAIHardnessLevel(int value)
    {
        if (value < 0 || value > 100) {
            Debug.LogWarning("limit exceeded: " + value);
            value = Mathf.Clamp(value, 0, 100);
        }
        
        hardnessLevel = value;
    }
    
    private void ResetValues() {
        onUpdate = false;
        isClimbingUp = false;
        isDoubleJumpActive = false;
    }

    /// <summary>
    /// CancelInvoke stops a scheduled second jump, so the AI cannot jump after control has stopped.
    /// </summary>
    public void StopControl()
    {
        ResetValues();
        CancelInvoke("PlayerJump");
        player.SetDoubleJump(false);
    }

    public void MyUpdate()
    {
        if(!onUpdate) { return; }

        reactionFreezeTime -= Time.deltaTime;
        
        if(reactionFreezeTime > 0) { return; }	
        
        // While climbing, the AI jumps repeatedly, spacing jumps by climbingReactionFreezeTime of
        // jumpable time plus a fixed 0.03 s freeze. This branch never disarms itself;
        // OnTriggerExit does.
        if (isClimbingUp) {
            if (player.CanJump()) {
                climbingReactionFreezeTime -= Time.deltaTime;
            }
            
            if (climbingReactionFreezeTime <= 0 && player.Jump()) {
                reactionFreezeTime = 0.03f;
                climbingReactionFreezeTime = GetClimbingDelay();
                if (isPerfectClimbingUp) {
                    climbingReactionFreezeTime = 0f;
                }
            }
        }
        else {
            // Tries player.Jump every frame until it succeeds, then disarms. A double jump also
            // enables double-jump mode and schedules the second jump.
            if (player.Jump()) {
                if (isDoubleJumpActive) {
                    onUpdate = false;
                    player.SetDoubleJump(true);
                    // Invoke here and CancelInvoke in StopControl find PlayerJump by its string
                    // name, so renaming that method breaks both.
                    Invoke("PlayerJump", GetDoubleJumpDelay());
                }
                onUpdate = false;
            }
        }
    }
    
    /// <summary>
    /// Example on an ordinary level at hardness 50: min 0 and max 0.5 give bounds Lerp(0.5) = 0.25
    /// and Lerp(0.2) = 0.1, so the wait falls between 0.1 and 0.25 s. Levels 21 and 22 halve both
    /// bounds, and level 19 scales them by 0.8.
    /// </summary>
    private float GetClimbingDelay() 
    {
        float min = climbingDelayMinValue;
        float max = climbingDelayMaxValue;
        
        if (GameManager.Instance.GetCurrentLevelID() == 21 || GameManager.Instance.GetCurrentLevelID() == 22) {
            min *= 0.5f;
            max *= 0.5f;
        }
        if (GameManager.Instance.GetCurrentLevelID() == 19) {
            min *= 0.8f;
            max *= 0.8f;
        }
                
        var minValue = 100 - hardnessLevel;
        var maxValue = 100 - Mathf.Min(hardnessLevel + 30, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    /// <summary>
    /// Uses the same inverted mapping on 0 to 0.4 s. Hardness 0 draws between 0.28 and 0.4, and
    /// hardness 100 gives exactly 0. Level 24 scales both bounds by 0.4.
    /// </summary>
    private float GetNormalJumpDelay() 
    {
        float min = normalJumpDelayMinValue;
        float max = normalJumpDelayMaxValue;
        if (GameManager.Instance.GetCurrentLevelID() == 24) {
            min *= 0.4f;
            max *= 0.4f;
        }
        
        var minValue = 100 - hardnessLevel;
        var maxValue = 100 - Mathf.Min(hardnessLevel + 30, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    /// <summary>
    /// Both interpolation points equal 100 - hardness, so the result is fixed at 0.1 * (100 -
    /// hardness) / 100, for example 0.05 s at hardness 50.
    /// </summary>
    private float GetMinimumNormalJumpDelay() 
    {
        float min = 0f;
        float max = 0.1f;
        var minValue = 100 - hardnessLevel;
        var maxValue = 100 - Mathf.Min(hardnessLevel, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    private float GetDoubleJumpFirstDelay() 
    {
        float min = 0f;
        float max = 0.1f;
        var minValue = 100 - hardnessLevel;
        var maxValue = 100 - Mathf.Min(hardnessLevel + 30, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    /// <summary>
    /// This mapping is not inverted, so higher hardness waits longer before the second jump. At
    /// hardness 50 on an ordinary level, the bounds are 0.45 and 0.54 s.
    /// </summary>
    private float GetDoubleJumpDelay() 
    {
        float min = doubleJumpDelayMinValue;
        float max = doubleJumpDelayMaxValue;
        // Levels 18 and 26 shift the whole range later by 0.5 s; level 29 only raises the upper
        // end.
        if (GameManager.Instance.GetCurrentLevelID() == 18 || GameManager.Instance.GetCurrentLevelID() == 26) {
            min += 0.5f;
            max += 0.5f;
        }
        if (GameManager.Instance.GetCurrentLevelID() == 29) {
            max += 0.3f;
        }
        
        var minValue = hardnessLevel;
        var maxValue = Mathf.Min(hardnessLevel + 30, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    private float GetSwingJumpDelay() 
    {
        float min = normalJumpDelayMinValue;
        float max = normalJumpDelayMaxValue;
        var minValue = 100 - hardnessLevel;
        var maxValue = 100 - Mathf.Min(hardnessLevel + 30, 100);
        var minDelay = Mathf.Lerp(min, max, minValue / 100);
        var maxDelay = Mathf.Lerp(min, max, maxValue / 100);
        return Random.Range(minDelay, maxDelay);
    }
    
    /// <summary>
    /// The integer roll runs 0 to 100, and subtracting 30 makes any hardness of 70 or more always
    /// pass. At hardness 40, rolls 0 to 70 pass, which is 71 of 101.
    /// </summary>
    private bool IsUsePerfectWay() 
    {
        return Random.Range(0, 101) - 30 <= hardnessLevel;
    }
    
    /// <summary>
    /// Mandatory double jumps on levels with an ID above 14 are always taken. Otherwise rolls from
    /// 0 to hardness pass, for example 51 of 101 at hardness 50.
    /// </summary>
    private bool IsUseDoubleJump(bool isOptional) 
    {
        if (!isOptional && GameManager.Instance.GetCurrentLevelID() > 14) {
            return true;
        }
        
        return Random.Range(0, 101) <= hardnessLevel;
    }
    
    /// <summary>
    /// The result becomes onUpdate at trap triggers. It can be true only on lap 0, and only when
    /// the 0 to 99 roll exceeds hardness, for example 49 of 100 at 50.
    /// </summary>
    private bool CanBeTrapped() 
    {
        return player.GetLapCount() == 0 && Random.Range(0, 100) > hardnessLevel;
    }
    
    private bool UseOptionalWay() 
    {
        return Random.Range(0, 101) > hardnessLevel;
    }
    
    private void PlayerJump()
    {
        player.Jump();
        player.SetDoubleJump(false);
    }
    
    private void SetReactionTime()
    {
        reactionFreezeTime = 0.1f;
    }

    private void OnTriggerEnter(Collider other) {
        
        if (other.gameObject.layer != 11) { return; }

        isPerfectClimbingUp = false;
        var info = other.gameObject.GetComponent<TriggerInfo>();

        lastEnteredTriggerGo = other.gameObject;
        if (isDebug)
        {
            Debug.Log("on trigger enter: " + other.gameObject.name);
        }
        
        if (info != null)
        {
            // A swing arms a jump with the swing delay only on first entry, or when more than 10 s
            // have passed since the previous entry. The entry time is refreshed either way, and
            // the remaining flags are skipped.
            if (info.isSwing) {
                if (!triggersEntered.ContainsKey(info)) {
                    triggersEntered.Add(info, Time.timeSinceLevelLoad);
                    onUpdate = true;
                    reactionFreezeTime = GetSwingJumpDelay();
                }
                else {
                    float oldTime = triggersEntered[info];
                    if (Time.timeSinceLevelLoad - oldTime > 10f)
                    {
                        onUpdate = true;
                        reactionFreezeTime = GetSwingJumpDelay();
                    }

                    triggersEntered[info] = Time.timeSinceLevelLoad;
                }
                return;
            }
            
            // The arm decision is built in order, and each later step overrides earlier ones:
            // optional roll, best-way roll, double jump, declined optional double jump, then the
            // trap roll last.
            if (info.isOptional) {
                if (UseOptionalWay()) {
                    onUpdate = true;
                }
                else {
                    onUpdate = false;
                }
            }
            else {
                onUpdate = true;
            }
            
            var bestWay = false;
            if (info.isBestWay) {
                onUpdate = IsUsePerfectWay();
                bestWay = true;
            }
            
            if (info.isDelayedJump) {
                reactionFreezeTime = GetNormalJumpDelay();
            }
            
            isClimbingUp = info.isClimbingUp;
            if (info.isDoubleJump && IsUseDoubleJump(info.isOptional)) {
                reactionFreezeTime = GetDoubleJumpFirstDelay();
                if (info.suddenFirstJumpWhenDoubleJump) {
                    reactionFreezeTime = Random.Range(0f, 0.05f);
                }
                isDoubleJumpActive = true;
                onUpdate = true;
            }
            else {
                isDoubleJumpActive = false;
            }
            
            // A best-way double-jump trigger forces double-jump mode even when IsUseDoubleJump
            // refused, keeping whatever reaction time is already set.
            if (bestWay && info.isDoubleJump) {
                isDoubleJumpActive = true;
            }
            
            if (isClimbingUp) {
                climbingReactionFreezeTime = GetClimbingDelay();
                if (info.isPerfectClimbingUp) {
                    isPerfectClimbingUp = true;
                    climbingReactionFreezeTime = 0f;
                }
            }
            
            if (info.isDoubleJump && !isDoubleJumpActive && info.isOptional) {
                onUpdate = true;
            }
            
            if (info.isTrap) {
                onUpdate = CanBeTrapped();
            }
            
            if (onUpdate && info.isMinDelayed) {
                reactionFreezeTime = GetMinimumNormalJumpDelay();
            }
        }
        else
        {
            onUpdate = true;
            reactionFreezeTime = 0;
        }
    }
    
    private void OnTriggerExit(Collider other) 
    {
        if (isDebug)
        {
            Debug.Log("on trigger exit: " + other.gameObject.name);
        }

        if(other.gameObject.layer != 11) { return; }

        if (lastEnteredTriggerGo != other.gameObject) {
            return;
        }

        // Zeroing the wait makes an armed non-climbing jump fire on the next MyUpdate, while a
        // climb is disarmed instead.
        reactionFreezeTime = 0;
        if (isClimbingUp) {
            onUpdate = false;
        }
        
        if (isDebug) {
            Debug.Log("on trigger exit: " + other.gameObject.name);
        }
        isClimbingUp = false;
    }
}
