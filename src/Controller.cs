/*
 * Drives one runner in a side-scrolling race, for a human tapping the screen or an AI component in
 * the same object. It moves the body with its Rigidbody and mirrors that motion onto the active
 * character's Animator. GameManager events move each round through its stages: a search refreshes
 * the character, a created level freezes and resets the body, a start releases it, and a finish
 * reports the result. Platforms and other components call the public methods to change its state,
 * speed, direction, jump power and gravity. Rank, coin and lap counts live here and are cleared by
 * ResetPlayer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameUI;
using TMPro;
using UnityEngine;
using static GameManager;
using UnityEngine.UI;

public class Controller : MonoBehaviour
{
    private CharacterBase activeCharacter;
    
    
    [SerializeField] private List<CharacterBase> characters = new List<CharacterBase>();

    [Header("Physics Settings")]
    [SerializeField] private PlayerState playerState;
    
    /// <summary>
    /// gravity is the downward force added each physics step while grounded or airborne.
    /// doubleJumpPower multiplies jumpPower for the second jump rather than replacing it.
    /// </summary>
    [SerializeField] private float gravity, climbGravity, moveSpeed, 
        jumpPower, fallmultiplier, doubleJumpPower;
    
    [SerializeField] private float speedMultiplier = 1;
    
    [SerializeField] private bool doubleJump;
    
    [SerializeField] private bool jumpStun;
    
    [SerializeField] private float jumpStunSecond;

    [Space(10)]
    [Header("Player Settings")]
    [SerializeField] private string playerName; 
    
    public int activeCharacterTypeId;
    
    [SerializeField] private float zOffset;

    [SerializeField] private ParticleSystem dieFx;

    /// <summary>
    /// disabledGravity is the downward force used while moveForceDisabled is set. climbTime and
    /// lastJumpTime are Time.time stamps. The two area fields remember the factors ApplyAreaForce
    /// applied so that ResetAreaForce can divide them back out.
    /// </summary>
    private float disabledGravity, climbTime, lastJumpTime, areaSpeedMultiplier, areaJumpMultiplier;
    
    /// <summary>
    /// areaForceApplyed guards ApplyAreaForce and ResetAreaForce so each factor is applied and
    /// removed exactly once.
    /// </summary>
    [SerializeField] private bool areaForceApplyed, wallDirectionUpdate, canInteraction;

    private int currentLapCount;
    
    private int currentCoinCount;

    private int activeCharacterId;

    /// <summary>
    /// Only the x component drives horizontal motion in FixedUpdate. A value of -1 on x runs the
    /// player leftwards.
    /// </summary>
    [SerializeField] private Vector3 moveDirection = Vector3.right;
    
    public bool moveForceDisabled;
    
    /// <summary>
    /// Set by the jump logic after the second jump; CanJump refuses further air jumps while it is
    /// true.
    /// </summary>
    [SerializeField] private bool doubleJumped;

    public bool isGamePlaying;

    [SerializeField] private bool isPlayerActive;

    [SerializeField] private Material playerMaterial;

    [SerializeField] private CapsuleCollider coll;

    [SerializeField] private Rigidbody rigid;

    private Animator currentAnim;

    private StateManager stateManager;

    private JumpManager jumpManager;

    [SerializeField]
    private PlatformBase lastPlatform = null;

    [SerializeField] private TextMeshPro nameField;

    private Coroutine moveForceCoroutine;

    /// <summary>
    /// Time.time of the last DisableMoveForce call; WaitGround waits at least 0.1 s past it.
    /// </summary>
    private float moveDisabledTime;

    /// <summary>
    /// Every IStopControl on this object, gathered in Awake and told to stop on each ResetPlayer.
    /// </summary>
    private List<IStopControl> controls = new List<IStopControl>();

    #region Properties

    public bool isAIPlayer;

    private AIPlayerNew aiPlayer;

    public LayerMask groundLayerMask;

    public int playerID;
    
    /// <summary>
    /// Raised on every lap finish, for human and AI players alike, with the finishing controller.
    /// </summary>
    public static System.Action<Controller> LapFinishedEvent;

    #endregion

    private void Awake()
    {
        playerState = PlayerState.OnGround;
        
        rigid = GetComponent<Rigidbody>();
        
        coll = GetComponent<CapsuleCollider>();

        stateManager = GetComponent<StateManager>();
        
        jumpManager = GetComponent<JumpManager>();

        aiPlayer = GetComponent<AIPlayerNew>();

        controls = GetComponents<IStopControl>().ToList();
    }

    /// <summary>
    /// Hides every character model, enables the one at the chosen index, and caches its Animator.
    /// The index must be valid for the characters list.
    /// </summary>
    private void UpdateCharacter()
    {
        activeCharacterId = GetCharacterId();
        
        foreach (var character in characters)
        {
            character.SetDisableCharacter();
        }
        // The store or skin id is used directly as a list index, so the list order must match
        // those ids.
        activeCharacter = characters[activeCharacterId];
        
        activeCharacter.SetActiveCharacter(playerMaterial);
        currentAnim = activeCharacter.GetAnim();

        if (!isAIPlayer)
        {
            // The human player's shirt texture comes from the store; AI players keep whatever
            // their material already holds.
            playerMaterial.mainTexture = GameUI.StoreManager.Instance.TshirtInUse();
            
        }

        // The color is looked up from the final texture, so it must run after the texture is
        // assigned.
        playerColor = AiSkinManager.instance.materialColorPair.GetColorOfTexture(playerMaterial.mainTexture);
    }

    /// <summary>
    /// Also stores the id in the public activeCharacterTypeId field as a side effect.
    /// </summary>
    private int GetCharacterId()
    {
        activeCharacterTypeId = isAIPlayer
            ? AiSkinManager.instance.GetCharacterId()
            : GameUI.StoreManager.Instance.CharacterInUse();
        
        return activeCharacterTypeId;
    }

    private void Start()
    {
        // Character setup waits until the end of the frame. Until it runs, currentAnim and
        // activeCharacter are unset, so any method touching them would fail if called first.
        BasicCoroutineHandler.Instance.WaitForEndOfFrame(() =>
        {
            UpdateCharacter();
            UpdatePlayerPosition();
        });

        // An AIPlayerNew on the same object makes this an AI runner and turns double jump off.
        // Otherwise it is a human runner with double jump on, overriding any inspector value.
        if (aiPlayer != null)
        {
            doubleJump = false;
            isAIPlayer = true;
        }
        else
        {
            doubleJump = true;
            isAIPlayer = false;
        }

        // Handlers subscribed here are removed in OnDestroy. Each handler except OnSearchStarted
        // ignores the event unless SetActivePlayer has run.
        GameManager.StartSearchingEvent += OnSearchStarted;

        GameManager.GameStartedEvent += OnGameStarted;
        
        GameManager.GameFinishedEvent += OnGameFinished;

        GameManager.LevelCreatedEvent += OnLevelCreated;
    }

    private void OnSearchStarted()
    {
        UpdateCharacter();
    }

    public void SetDoubleJump(bool canDoubleJump)
    {
        doubleJump = canDoubleJump;
    }

    public bool GetDoubleJump()
    {
        return doubleJump;
    }

    public bool IsDoubleJumped()
    {
        return doubleJumped;
    }

    public float GetJumpPower()
    {
        return jumpPower;
    }
    
    /// <summary>
    /// Only an active human player outside bonus and record modes reports a result. A userScore of
    /// 1 counts as a win; any other value counts as a loss.
    /// </summary>
    private void OnGameFinished(GameMode gameMode, int userScore)
    {
        if (!isPlayerActive)
            return;

        if (isAIPlayer)
            return;
        
        if (!isAIPlayer && !GameManager.Instance.IsInBonusMode() && !GameManager.Instance.IsInRecordMode())
        {
            AILevels.Instance().RaceFinished(userScore);

            if (userScore == 1)
                AnalyticsManager.instance.GameWinEvent(GameManager.Instance.GetCurrentLevelID());
            else
                AnalyticsManager.instance.GameLoseEvent(GameManager.Instance.GetCurrentLevelID());
        }
    }

    /// <summary>
    /// Puts the player back in its idle start pose. The body is made kinematic so nothing moves it
    /// until OnGameStarted releases it.
    /// </summary>
    private void OnLevelCreated(Level currentLevel)
    {
        if (!isPlayerActive)
            return;
        
        ResetPlayer();

        rigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rigid.isKinematic = true;
        
        moveDirection = currentLevel.startDirection;

        currentAnim.transform.forward = moveDirection;
        playerState = PlayerState.OnGround;
        
        currentAnim.Play("Idle", 0, 0);

        // Overrides the facing set from startDirection a few lines up, leaving the model turned 90
        // degrees about y for the idle pose.
        currentAnim.transform.eulerAngles = Vector3.up * 90f;
    }
    
    /// <summary>
    /// Undoes what OnLevelCreated set: the body becomes dynamic with continuous collision, and
    /// isGamePlaying lets Update and FixedUpdate run.
    /// </summary>
    private void OnGameStarted(Level currentLevel)
    {
        if (!isPlayerActive)
            return;
        
        rigid.isKinematic = false;
        rigid.collisionDetectionMode = CollisionDetectionMode.Continuous;

        isGamePlaying = true;
        
        currentAnim.SetTrigger("Start");

        if (moveDirection != currentLevel.startDirection)
            moveDirection = currentLevel.startDirection;

        playerColor = AiSkinManager.instance.materialColorPair.GetColorOfTexture(playerMaterial.mainTexture);
    }
    
    #region Controller

    public void SetAIHardness(int value)
    {
        if (aiPlayer != null)
            aiPlayer.SetAIHardnessLevel(value);
        else
            Debug.LogWarning("ai player script is null");
    }
    
    /// <summary>
    /// Runs only while playing. It handles input, lets StateManager and the AI update the state,
    /// then pushes velocity and state into the Animator and character.
    /// </summary>
    private void Update()
    {
        if (!isGamePlaying)
            return;
        
        // Taps whose y position is below Values.BannerHeight are ignored, so presses on that
        // bottom strip do not jump.
        if (Input.GetMouseButtonDown(0) && !isAIPlayer && Input.mousePosition.y >= Values.BannerHeight)
        {
            Jump();
        }
        
        stateManager.UpdatePlayerState();
        
        if (isAIPlayer)
            aiPlayer.MyUpdate();

        // Run speed relative to base speed. With moveSpeed 10, velocity.x of -5 gives 0.5, and 20
        // gives 2. A velocity.x of exactly 0 counts as full speed, giving 1.
        float animSpeed = Mathf.Abs((rigid.velocity.x == 0f ? moveSpeed : rigid.velocity.x) / moveSpeed);
        currentAnim.SetFloat("SpeedMultiplier", animSpeed);

        bool stepState = playerState == PlayerState.OnGround && Mathf.Abs(rigid.velocity.x) > 0;
        
        activeCharacter.SetStepState(stepState);

        // Cleared first and then set again from the animator's isSliding bool, so the character
        // always ends up matching the animator.
        activeCharacter.SetSlideState(false);
        
        
        bool slideState = currentAnim.GetBool("isSliding");
        activeCharacter.SetSlideState(slideState);

        // On ziplines, poles, ladders and the like, the facing is left to whatever code set it.
        if(GetForwardConditions()) currentAnim.transform.forward = moveDirection;
        
        currentAnim.SetFloat("YVelocity", rigid.velocity.y);
        
        activeCharacter.SetIconsDirection(Vector3.right);
    }

    /// <summary>
    /// Applies the player's forces each physics step. While movement is disabled only the
    /// disabledGravity pull applies. Otherwise normal states get gravity plus an eased horizontal
    /// velocity, and zipline and ladder states get a fixed velocity.
    /// </summary>
    private void FixedUpdate()
    {
        if (!isGamePlaying)
            return;

        if (moveForceDisabled)
        {
            rigid.AddForce(Vector3.down * disabledGravity);
            return;
        }
        
        if(GetGravityConditions())
        {
            rigid.AddForce(Vector3.down * GetGravity());

            Vector3 velocity = rigid.velocity;
            Vector3 newVel =  moveDirection * moveSpeed * speedMultiplier;
            
            // Time.deltaTime inside FixedUpdate is the fixed step. With a step of 0.02 the blend
            // factor is 0.066, so velocity.x of 0 against a target of 10 becomes 0.66 this step.
            // The z velocity is always forced to 0.
            float newXVel = Mathf.Lerp(velocity.x, newVel.x, Time.deltaTime * 3.3f);
            
            Vector3 newVelocity = new Vector3(newXVel, velocity.y, 0);
            
            rigid.velocity = newVelocity;
        }

        // On a zipline or ladder the whole velocity, including y, is set to moveDirection times
        // speed, so moveDirection must already point along that path.
        if (playerState == PlayerState.OnZipline || playerState == PlayerState.OnLadder)
        {
            Vector3 newVelocity = moveDirection * moveSpeed * speedMultiplier;
            rigid.velocity = newVelocity;
        }
    }

    /// <summary>
    /// Mirrors the FixedUpdate step for an external caller passing its own timeStep. It uses plain
    /// gravity even when climbing down, has no zipline or ladder branch, and ignores isGamePlaying.
    /// </summary>
    public void SimulatePhysics(float timeStep)
    {
        if (moveForceDisabled)
        {
            rigid.AddForce(Vector3.down * disabledGravity);
            
            // There is no WaitGround coroutine here. The disabled flag clears on the first
            // simulated step taken outside the OnAir state.
            if (playerState != PlayerState.OnAir)
                moveForceDisabled = false;
        }
        else if (GetGravityConditions())
        {
            rigid.AddForce(Vector3.down * gravity);

            Vector3 velocity = rigid.velocity;
            Vector3 newVel = moveDirection * moveSpeed * speedMultiplier;

            float newXVel =
                Mathf.Lerp(velocity.x, newVel.x, timeStep * 3.3f);
            Vector3 newVelocity = new Vector3(newXVel, velocity.y, 0);

            rigid.velocity = newVelocity;
        }
    }

    /// <summary>
    /// ResetYVelocity also resets x to base run speed before the impulse. The jump therefore always
    /// starts from the same vertical speed regardless of any fall.
    /// </summary>
    public void SimulateJump()
    {
        ResetYVelocity();
        
        CheckStopped();
        rigid.AddForce(Vector3.up * jumpPower, ForceMode.Impulse);
        UpdateLastJumpTime();
    }

    public void SimulateSecondJump()
    {
        ResetYVelocity();
        
        CheckStopped();
        rigid.AddForce(Vector3.up * jumpPower * doubleJumpPower, ForceMode.Impulse);
        UpdateLastJumpTime();
    }

    /// <summary>
    /// Same as TrampolineJump but with no animation and no isGamePlaying check.
    /// </summary>
    public void TrampolineSimulate(Vector3 jumpDirection)
    {
        rigid.velocity = new Vector3(rigid.velocity.x, 0, rigid.velocity.z);
        rigid.AddForce(jumpDirection, ForceMode.Impulse);
        lastJumpTime = Time.time;
    }

    public void AddSimulationForce(Vector3 force, ForceMode mode)
    {
        rigid.AddForce(force, mode);
    }

    /// <summary>
    /// Flag-only variant with no ground-waiting coroutine; SimulatePhysics or ResetDisabledForces
    /// clears it.
    /// </summary>
    public void DisableMoveForceSimulate(float gravity)
    {
        moveForceDisabled = true;
        disabledGravity = gravity;
    }
    
    public void DisableMoveForceSimulate()
    {
        moveForceDisabled = true;
        disabledGravity = gravity;
    }

    /// <summary>
    /// Sets x to base speed along moveDirection, ignoring speedMultiplier, and zeroes y.
    /// </summary>
    public void SetDefaultSpeed()
    {
        rigid.velocity = new Vector3(moveDirection.x * moveSpeed, 0, rigid.velocity.z);
    }

    public void ResetDisabledForces()
    {
        moveForceDisabled = false;
    }

    public void SwingJumpSimulate(Vector3 force)
    {
        ResetVelocity();
        AddSimulationForce(force, ForceMode.Impulse);
        UpdateLastJumpTime();
    }

    public void SetAfterMotionSpeed(float speed)
    {
        rigid.velocity = new Vector3(moveDirection.x * moveSpeed * speed, 0, rigid.velocity.z);
    }

    /// <summary>
    /// The player's world z plus zOffset is written as the local z of the model and the death
    /// effect. Both therefore sit at the same depth offset from the body.
    /// </summary>
    public void UpdatePlayerPosition()
    {
        float zPos = (transform.position + Vector3.forward * zOffset).z;
        currentAnim.transform.localPosition = new Vector3(currentAnim.transform.localPosition.x,
           currentAnim.transform.localPosition.y,  zPos);

        dieFx.transform.localPosition = new Vector3(dieFx.transform.localPosition.x,
            dieFx.transform.localPosition.y, zPos);
    }

    /// <summary>
    /// Casts along moveDirection from half the capsule height above the transform, reaching half
    /// the x scale plus 0.1. A hit while grounded stops the body completely.
    /// </summary>
    public void CheckStopped()
    {
        Vector3 selfPos = transform.position - Vector3.down * coll.height * 0.5f;
        float raySize = transform.localScale.x / 2 + 0.1f;

        bool isBlocked = Physics.Raycast(selfPos, moveDirection, raySize, groundLayerMask);
        
        if (isBlocked && playerState == PlayerState.OnGround)
        {
            print("stopeed");
            rigid.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Refuses a jump on a zipline. In the air it allows one extra jump only when double jump is
    /// enabled and not yet used. Every other state may jump.
    /// </summary>
    public bool CanJump()
    {
        if (playerState == PlayerState.OnZipline)
            return false;

        if (playerState == PlayerState.OnAir && !doubleJump)
            return false;

        if (playerState == PlayerState.OnAir && doubleJump && doubleJumped)
            return false;

        return true;
    }

    public bool Jump()
    {
        return jumpManager.Jump();
    }

    public void TrampolineJump(Vector3 jumpDirection)
    {
        if (!isGamePlaying)
            return;
        
        currentAnim.Play("Jump Start", 0, 0);
        rigid.velocity = new Vector3(rigid.velocity.x, 0, rigid.velocity.z);
        rigid.AddForce(jumpDirection, ForceMode.Impulse);
        lastJumpTime = Time.time;
    }

    public void AddForce(Vector3 forceDirection, ForceMode mode)
    {
        if (!isGamePlaying)
            return;
        
        rigid.AddForce(forceDirection, mode);
    }

    /// <summary>
    /// On the first contact at least 0.2 s after a jump, vertical speed drops to 40 percent. For
    /// example, -10 becomes -4.
    /// </summary>
    public void CheckFirstTouch()
    {
        if (playerState == PlayerState.OnAir && Time.time - lastJumpTime > 0.2f)
        {
            rigid.velocity = new Vector3(rigid.velocity.x, rigid.velocity.y * 0.4f,
                rigid.velocity.z);
        }
    }

    /// <summary>
    /// ResetPlayer runs first because it stops all coroutines; DisableFX is started afterwards so
    /// it survives. The model is hidden and the death effect plays for 2 seconds.
    /// </summary>
    public void Die()
    {
        ResetPlayer();
        
        currentAnim.gameObject.SetActive(false);
        dieFx.gameObject.SetActive(true);
        StartCoroutine(DisableFX());
        dieFx.Play();
    }

    IEnumerator DisableFX()
    {
        yield return new WaitForSeconds(2);
        dieFx.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the player to a neutral, non-playing state. It stops external controls and
    /// coroutines, clears animator flags and rank marks, zeroes motion, undoes area force, and
    /// clears the counters and flags. Callers that want a later animation must set it after this,
    /// since ResetAnimation fires the Finish trigger.
    /// </summary>
    private void ResetPlayer()
    {
        foreach (var control in controls)
        {
            control.StopControl();
        }
        
        // Also cancels the WaitGround and WaitFinished coroutines, which is why moveForceDisabled
        // is cleared explicitly below.
        StopAllCoroutines();
        
        ResetAnimation();
        
        DisableRankMarks();
        
        rigid.velocity = Vector3.zero;
        transform.eulerAngles = Vector3.zero;
        currentAnim.transform.eulerAngles = new Vector3(0,currentAnim.transform.eulerAngles.y,0);
        playerState = PlayerState.OnGround;

        ResetAreaForce();
        activeCharacter.SetStepState(false);
        activeCharacter.SetSlideState(false);
        
        dieFx.gameObject.SetActive(false);
        
        UpdatePlayerPosition();
        speedMultiplier = 1;
        currentCoinCount = 0;
        currentLapCount = 0;
        isGamePlaying = false;
        moveForceDisabled = false;
        doubleJumped = false;
        wallDirectionUpdate = false;
        canInteraction = true;
    }

    /// <summary>
    /// Climbing down, gravity grows with time since UpdateClimbTime. With climbGravity 5 and 0.5 s
    /// elapsed, the pull is 5 + 0.5 × 5 × 2 = 10.
    /// </summary>
    private float GetGravity()
    {
        if (playerState == PlayerState.ClimbingDown)
        {
            return climbGravity + (Time.time - climbTime) * climbGravity * 2;
        }
        
        return gravity;
    }

    public void SetInteractionState(bool state)
    {
        canInteraction = state;
    }

    public bool GetInteractionState()
    {
        return canInteraction;
    }

    public void ResetVelocity()
    {
        rigid.velocity = Vector3.zero;
    }

    public void UpdateClimbTime()
    {
        climbTime = Time.time;
    }

    public int GetLapCount()
    {
        return currentLapCount;
    }

    /// <summary>
    /// Reports isGamePlaying, so a player between rounds also reads as not alive.
    /// </summary>
    public bool IsPlayerAlive()
    {
        return isGamePlaying;
    }
    
    public bool GetWallDirectionState()
    {
        return wallDirectionUpdate;
    }
    
    #endregion

    #region Properties

    public Vector3 GetMoveDirection()
    {
        return moveDirection;
    }

    public void SetMoveDirection(Vector3 newDirection)
    {
        moveDirection = newDirection;
    }

    /// <summary>
    /// Turns only the model, not the physics body, which never rotates here apart from the reset in
    /// ResetPlayer.
    /// </summary>
    public void UpdateRotation()
    {
        currentAnim.transform.forward = moveDirection;
    }
    
    public void UpdateRotation(Vector3 newDirection)
    {
        currentAnim.transform.forward = newDirection;
    }

    public void ReverseMoveDirection()
    {
        moveDirection *= -1;
    }

    public void SetAnimBool(string animName, bool animState)
    {
        currentAnim.SetBool(animName, animState);
    }
    
    public void SetAnimInt(string animName, int animState)
    {
        currentAnim.SetInteger(animName, animState);
    }
    
    public void SetAnimFloat(string animName, float animState)
    {
        currentAnim.SetFloat(animName, animState);
    }
    
    public void SetAnimPlay(string name, int layer, float time)
    {
        currentAnim.Play(name, layer, time);
    }

    public void SetAnimTrigger(string triggerName)
    {
        currentAnim.SetTrigger(triggerName);
    } 
    
    public bool GetAnimBool(string animName)
    {
       return currentAnim.GetBool(animName);
    }

    public Rigidbody GetRigidbody()
    {
        return rigid;
    }

    public float GetLastJumpTime()
    {
        return lastJumpTime;
    }

    /// <summary>
    /// Multiplies onto the current value. Any active area force is removed first so that
    /// ResetAreaForce does not later divide a factor out of an unrelated value.
    /// </summary>
    public void UpdateSpeedMultiplier(float multiplier)
    {
        if (areaForceApplyed)
        {
            Debug.LogError("Errorrr");
            ResetAreaForce();
        }
        
        speedMultiplier *= multiplier;
    }

    /// <summary>
    /// Overwrites the multiplier outright, after removing any area force for the same reason as
    /// UpdateSpeedMultiplier.
    /// </summary>
    public void SetSpeedMultiplier(float multiplier)
    {
        if (areaForceApplyed)
        {
            Debug.LogError("Errorrr");
            ResetAreaForce();
        }
        
        speedMultiplier = multiplier;
    }

    public void UpdateState(PlayerState newState)
    {
        playerState = newState;
    }

    public PlayerState GetState()
    {
        return playerState;
    }
    
    public float GetMoveSpeed()
    {
        return moveSpeed;
    }

    public float GetSpeedMultiplier()
    {
        return speedMultiplier;
    }
    
    /// <summary>
    /// True once more than 0.1 s has passed since lastJumpTime, meaning the jump is no longer
    /// fresh.
    /// </summary>
    public bool IsJumped()
    {
        return Time.time - lastJumpTime > 0.1f;
    }

    /// <summary>
    /// Inside a speed area the stamp is pushed 1 s into the future. IsJumped then stays false for
    /// about 1.1 s and CheckFirstTouch waits about 1.2 s.
    /// </summary>
    public void UpdateLastJumpTime()
    {
        
        float newTime = Time.time;

        if (areaForceApplyed)
        {
            newTime += 1;
        }
        
        lastJumpTime = newTime;
    }

    public bool IsJumpedStunActive()
    {
        return jumpStun;
    }
    
    public void SetStartDirection(Vector3 direction)
    {
        currentAnim.transform.forward = direction;
        moveDirection = direction;
    }
    
    public void SetDoubleJumpState(bool newState)
    {
        doubleJumped = newState;
    }

    public float GetDoubleJumpPower()
    {
        return doubleJumpPower;
    }
    
    public void PlayAnim(string name, int layer, float time)
    {
        currentAnim.Play(name, layer, time);
    }

    public void SetAnimRotation(Vector3 euler)
    {
        currentAnim.transform.localEulerAngles = euler;
    }

    public Animator GetCurrentAnim()
    {
        return currentAnim;
    }

    #endregion

    public void SetLastPlatform(PlatformBase usedPlatform)
    {
        lastPlatform = usedPlatform;
    }

    public void ResetLastPlatform()
    {
        lastPlatform = null;
    }

    public PlatformBase GetLastPlatform()
    {
        return lastPlatform;
    }

    #region Object Calls 

    /// <summary>
    /// Pass -1 to mirror horizontal velocity or 1 to keep it; other values scale it.
    /// </summary>
    public void SetVelocityDirection(int direction)
    {
        rigid.velocity = new Vector3(direction * rigid.velocity.x, rigid.velocity.y, rigid.velocity.z);
    }

    /// <summary>
    /// Despite the name, x is also reset to base run speed along moveDirection, ignoring
    /// speedMultiplier, while y becomes 0.
    /// </summary>
    public void ResetYVelocity()
    {      
        rigid.velocity = new Vector3(moveSpeed * moveDirection.x, 0, rigid.velocity.z);
    }

    public void ResetXVelocity()
    {      
        rigid.velocity = new Vector3(0, rigid.velocity.y, rigid.velocity.z);
    }

    /// <summary>
    /// Applies speed and jump factors at most once until ResetAreaForce runs, and marks the double
    /// jump as used. For example, speedMultiplier 1 with multiplier 1.5 becomes 1.5, and the reset
    /// divides it back to 1.
    /// </summary>
    public void ApplyAreaForce(float multiplier, float jumpMultiplier, bool wallDirectionUpdate)
    {
        if (areaForceApplyed)
            return;
        
        currentAnim.SetFloat("JumpType", 1f);
        
        SetDoubleJumpState(true);
        
        speedMultiplier *= multiplier;
        
        jumpPower *= jumpMultiplier;

        areaSpeedMultiplier = multiplier;
        
        areaJumpMultiplier = jumpMultiplier;

        areaForceApplyed = true;
        
        this.wallDirectionUpdate = wallDirectionUpdate;
    }

    /// <summary>
    /// Divides out exactly the stored factors. Any other change made to speedMultiplier or
    /// jumpPower in between is kept, scaled by the inverse.
    /// </summary>
    public void ResetAreaForce()
    {
        if (!areaForceApplyed)
            return;
        
        currentAnim.SetFloat("JumpType", 0f);
            
        speedMultiplier /= areaSpeedMultiplier;
        
        jumpPower /= areaJumpMultiplier;

        areaForceApplyed = false;
        
        wallDirectionUpdate = false;
    }

    public bool IsAreaForceApplyed()
    {
        return areaForceApplyed;
    }

    /// <summary>
    /// Must run before the level and game events, which are ignored while isPlayerActive is false.
    /// </summary>
    public void SetActivePlayer()
    {
        isPlayerActive = true;
        currentAnim.gameObject.SetActive(true);
    }

    public void DeActivePlayer()
    {
        isPlayerActive = false;
        isGamePlaying = false;
        
        activeCharacter.SetDisableCharacter();
    }

    #endregion

    /// <summary>
    /// The lap is counted and announced even when not playing. The teleport only happens during
    /// play.
    /// </summary>
    public void OnLapFinished(LevelFinish levelFinish)
    {
        currentLapCount++;

        LapFinishedEvent(this);
        
        if (!isAIPlayer)
        {
            if (GameManager.Instance.gameMode == GameMode.fixedLap || FirebaseController.ShowLapOnBR)
                UiManagerNew.Instance.SetLapCount(currentLapCount, GameManager.Instance.lapCount);
        }

        if (!isGamePlaying)
            return;

        if (levelFinish.IsTeleportFinish())
        {
            transform.position = levelFinish.GetTeleportPosition();
            moveDirection = levelFinish.GetTeleportDirection();
        }
    }

    /// <summary>
    /// A winner dances with the store-selected animation and turns to face 180 degrees. A loser is
    /// simply reset.
    /// </summary>
    public void FinishRace(bool winState)
    {
        if (winState)
        {
            UiManagerNew.Instance.gamePlayUi.eliminateGo.SetActive(false);
            
            ResetPlayer();
            
            int animIndex = StoreManager.Instance.AnimationInUse();
            currentAnim.SetFloat("DanceType", animIndex);
            currentAnim.SetTrigger("Dance");
            
            currentAnim.transform.eulerAngles = Vector3.up * 180;
        }
        else
            ResetPlayer();
    }

    public void FinishGame(bool isWinPlayer)
    {
        StartCoroutine(WaitFinished(isWinPlayer));
    }

    /// <summary>
    /// Waits until grounded plus a random 0.1 to 0.3 s, then damps velocity by 5 percent per frame
    /// for a random 0.2 to 0.5 s. The player is reset and, if not the winner, plays one of two cry
    /// variants.
    /// </summary>
    IEnumerator WaitFinished(bool isWinPlayer)
    {
        yield return new WaitUntil(() => playerState == PlayerState.OnGround);

        float delayTime = UnityEngine.Random.Range(0.1f, 0.3f);

        yield return new WaitForSeconds(delayTime);
        
        float stopTime = UnityEngine.Random.Range(0.2f, 0.5f);

        float dot = Vector3.Dot(moveDirection.normalized, rigid.velocity.normalized);

        // The loop also ends once velocity no longer points along moveDirection. A zero velocity
        // normalizes to zero, giving a dot of 0, which ends it too.
        while (stopTime > 0 && dot > 0)
        {
            rigid.velocity *= 0.95f;

            dot = Vector3.Dot(moveDirection.normalized, rigid.velocity.normalized);

            stopTime -= Time.deltaTime;
            
            yield return new WaitForEndOfFrame();
        }
        
        ResetPlayer();

        if (!isWinPlayer)
        {
            int cryType = UnityEngine.Random.Range(0, 2);
            currentAnim.SetFloat("CryType", cryType);
            currentAnim.SetTrigger("Cry");
        }
    }

    #region Properties

    /// <summary>
    /// Camera look direction. Poles give 1.5 times moveDirection, both climbing states give the
    /// reverse direction, and all other states give moveDirection.
    /// </summary>
    public Vector3 GetCamDirection()
    {
        if (playerState == PlayerState.OnPole)
        {
            return moveDirection * 1.5f;
        }
        else if (playerState == PlayerState.ClimbingDown || playerState == PlayerState.ClimbingUp)
        {
            return -moveDirection;
        }

        return moveDirection;
    }

    public void SetPlayer(string playerNameString)
    {
        playerName = playerNameString;
        nameField.text = playerNameString;
    }

    public void UpdateCoinCount()
    {
        currentCoinCount++;
    }

    public int GetPlayerCoinCount()
    {
        return currentCoinCount;
    }

    public int playerRank = 1;
    
    public int GetPlayerRank()
    {
        return playerRank;
    }

    public void SetPlayerRank(int rank)
    {
        playerRank = rank;
    }

    /// <summary>
    /// The local settings object takes precedence when it exists; otherwise the remote flag
    /// decides. Only the fallback branch also checks record mode.
    /// </summary>
    private bool ShowIndicator()
    {
        if(SettingsManager.instance != null)
            return SettingsManager.instance.showIndicator && !GameManager.Instance.IsInBonusMode();
        else
            return FirebaseController.IndicatorOn && !GameManager.Instance.IsInBonusMode() && !GameManager.Instance.IsInRecordMode();
    }

    /// <summary>
    /// Stores the rank while playing and updates the overhead mark. In fixed-lap mode first place
    /// gets a crown. In battle royale first place gets a crown and last live place gets a skull;
    /// rank 1 is checked first, so a sole survivor shows the crown.
    /// </summary>
    public void UpdateRank(int rank)
    {
        if (!isGamePlaying)
            return;
        
        GameMode gameMode = GameManager.Instance.GetCurrentGameMode();
        
        playerRank = rank;

        if (gameMode == GameMode.fixedLap)
        {
            if (rank == 1 && ShowIndicator())
            {
                SetCrown();
            }
            else
                DisableRankMarks();
        }
        else if (gameMode == GameMode.battleRoyale)
        {
            if (rank == 1 && ShowIndicator())
            {
                SetCrown();
            }

            else if (rank == GameManager.Instance.GetLivePlayerCount() && ShowIndicator())
            {
                SetSkull();
            }

            else
                DisableRankMarks();

            // The elimination notice depends only on being in last live place, not on
            // ShowIndicator, so it can fire when no skull is shown.
            if (rank == GameManager.Instance.GetLivePlayerCount())
            {
                if(SettingsManager.instance != null)
                {
                    if (SettingsManager.instance.showEliminatePlayer)
                        UiManagerNew.Instance.SetEliminatePlayer(playerID, playerName, playerColor);
                }
                else if (FirebaseController.ShowEliminatePlayer)
                {
                    UiManagerNew.Instance.SetEliminatePlayer(playerID, playerName, playerColor);
                }
            }
        }
    }

    private void SetCrown()
    {
        activeCharacter.SetCrownState(true);
        activeCharacter.SetSkullState(false);
        activeCharacter.SetRankState(false);
    }

    private void SetSkull()
    {
        activeCharacter.SetCrownState(false);
        activeCharacter.SetSkullState(true);
        activeCharacter.SetRankState(false);
    }

    private void SetRank(int rank)
    {
        activeCharacter.SetCrownState(false);
        activeCharacter.SetSkullState(false);
        activeCharacter.SetRankState(true);
        activeCharacter.UpdateRank(rank);
    }

    private void DisableRankMarks()
    {
        activeCharacter.SetCrownState(false);
        activeCharacter.SetSkullState(false);
        activeCharacter.SetRankState(false);
    }

    #endregion

    /// <summary>
    /// Unlike the Simulate variant, this one starts WaitGround, which re-enables movement on
    /// landing. Any earlier wait is stopped first so only one runs.
    /// </summary>
    public void DisableMoveForce(float gravity)
    {
        moveForceDisabled = true;
        disabledGravity = gravity;
        moveDisabledTime = Time.time;

        if (moveForceCoroutine != null)
            StopCoroutine(moveForceCoroutine);
        moveForceCoroutine = StartCoroutine(WaitGround());
    }

    public void DisableMoveForce()
    {
        moveForceDisabled = true;
        disabledGravity = gravity;
        moveDisabledTime = Time.time;
        
        if (moveForceCoroutine != null)
            StopCoroutine(moveForceCoroutine);
        moveForceCoroutine = StartCoroutine(WaitGround());
    }

    /// <summary>
    /// The 0.1 s floor keeps a call made while still grounded from re-enabling movement before the
    /// body has left the ground.
    /// </summary>
    IEnumerator WaitGround()
    {
        yield return new WaitUntil(() =>
            playerState != PlayerState.OnAir && Time.time - moveDisabledTime > 0.1f);

        moveForceDisabled = false;
    }

    /// <summary>
    /// Sets the model's local z to a fifth of zOffset, for example 0.4 for a zOffset of 2, instead
    /// of the world-based depth UpdatePlayerPosition uses.
    /// </summary>
    public void ResetAnimOffset()
    {
        currentAnim.transform.localPosition = new Vector3(currentAnim.transform.localPosition.x,
            currentAnim.transform.localPosition.y, zOffset * 0.2f);
    }

    public float GetPlayerOffset()
    {
        return zOffset;
    }

    public string GetPlayerName()
    {
        return playerName;
    }

    public int GetActiveCharacterId()
    {
        return activeCharacterId;
    }

    public bool PlayerIsActive()
    {
        return isPlayerActive;
    }

    private void OnDestroy()
    {
        GameManager.StartSearchingEvent -= OnSearchStarted;

        GameManager.GameStartedEvent -= OnGameStarted;
        
        GameManager.GameFinishedEvent -= OnGameFinished;

        GameManager.LevelCreatedEvent -= OnLevelCreated;
    }

    /// <summary>
    /// States in which FixedUpdate adds gravity and eases horizontal speed. GetForwardConditions
    /// below lists the same four states.
    /// </summary>
    private bool GetGravityConditions()
    {
        return playerState == PlayerState.OnGround || playerState == PlayerState.OnAir ||
               playerState == PlayerState.ClimbingDown || playerState == PlayerState.ClimbingUp;
    }
    
    private bool GetForwardConditions()
    {
        return playerState == PlayerState.ClimbingDown || playerState == PlayerState.ClimbingUp 
               || playerState == PlayerState.OnAir || playerState == PlayerState.OnGround;
    }

    public Color playerColor;

    /// <summary>
    /// Clears every state flag on the animator and fires Finish, so the animator returns to its end
    /// state before any new trigger is set.
    /// </summary>
    private void ResetAnimation()
    {
        currentAnim.SetFloat("JumpType", 0);
        currentAnim.SetBool("OnGround", false);
        currentAnim.SetBool("OnWall", false);
        currentAnim.SetBool("isJumped", false);
        currentAnim.SetBool("OnZipline", false);
        currentAnim.SetBool("isSliding", false);
        currentAnim.SetBool("OnPole", false);
        currentAnim.SetBool("OnLadder", false);
        currentAnim.SetBool("OnRope", false);
        currentAnim.SetBool("OnSwing",false);
        currentAnim.SetBool("isFlipPlatform", false);

        currentAnim.SetTrigger("Finish");
        
    }
    
    #region Debug
    public List<Vector3> path = new List<Vector3>();

    public void UpdatePlayerPath(List<Vector3> path)
    {
        this.path = path;
    }

    /// <summary>
    /// Draws the stored path in the editor during play. There is a sphere at every point but the
    /// last and a line between each consecutive pair. A path with zero or one point draws nothing.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!isGamePlaying)
            return;

        for (int i = 0; i < path.Count-1; i++)
        {
            Gizmos.color = Color.red;
            
            Gizmos.DrawSphere(path[i], 0.5f);
            
            Gizmos.color = Color.red;
            
            Gizmos.DrawLine(path[i], path[i + 1]);
        }
    }
    #endregion
}
