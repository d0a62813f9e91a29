using UnityEngine;

public class JumpManager : MonoBehaviour
{
    private Controller controller;

    private void Awake()
    {
        controller = GetComponent<Controller>();
    }

    /// <summary>
    /// A jump from the ground, or the double jump in the air. Returns whether the runner jumped.
    /// </summary>
    public bool Jump()
    {
        if (!controller.isGamePlaying || !controller.CanJump())
            return false;

        if (controller.GetState() == PlayerState.OnGround)
        {
            controller.SimulateJump();
            controller.UpdateState(PlayerState.OnAir);
            controller.PlayAnim("Jump Start", 0, 0);
            return true;
        }

        // CanJump lets an air jump through only while the double jump is left.
        if (controller.GetState() == PlayerState.OnAir)
        {
            controller.SimulateSecondJump();
            controller.SetDoubleJumpState(true);
            return true;
        }

        return false;
    }
}
