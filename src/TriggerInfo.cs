/*
 * Inspector-set flags on a trigger object, describing the kind of jump, climb, trap or swing it
 * marks for code that reads it.
 */
using UnityEngine;

public class TriggerInfo : MonoBehaviour
{
    public bool isOptional;
    public bool isDelayedJump;
    public bool isMinDelayed;

    public bool isClimbingUp;
    public bool isPerfectClimbingUp;
    public bool isBestWay;

    public bool isDoubleJump;
    public bool isTrap;
    public bool suddenFirstJumpWhenDoubleJump;

    public bool isSwing;
    public float swingCooldownTime;

    
    
}
