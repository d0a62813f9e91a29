using UnityEngine;

/// <summary>
/// Keeps a runner's OnGround and OnAir states in step with a downward ground check. The platform
/// states are left to the platforms.
/// </summary>
public class StateManager : MonoBehaviour
{
    [SerializeField] private float groundCheckDistance = 0.1f;

    private Controller controller;

    private void Awake()
    {
        controller = GetComponent<Controller>();
    }

    public void UpdatePlayerState()
    {
        PlayerState state = controller.GetState();

        if (state != PlayerState.OnGround && state != PlayerState.OnAir)
            return;

        bool grounded = Physics.Raycast(transform.position + Vector3.up * groundCheckDistance, Vector3.down,
            groundCheckDistance * 2, controller.groundLayerMask);

        // A fresh jump still touches the ground until the next physics step lifts it, so landing
        // waits for IsJumped.
        if (grounded && state == PlayerState.OnAir && controller.IsJumped())
        {
            controller.CheckFirstTouch();
            controller.SetDoubleJumpState(false);
            controller.UpdateState(PlayerState.OnGround);
        }
        else if (!grounded && state == PlayerState.OnGround)
        {
            controller.UpdateState(PlayerState.OnAir);
        }

        bool onGround = controller.GetState() == PlayerState.OnGround;
        controller.SetAnimBool("OnGround", onGround);
        controller.SetAnimBool("isJumped", !onGround);
    }
}
