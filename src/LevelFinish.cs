using UnityEngine;

/// <summary>
/// The level's finish trigger. A runner crossing it finishes a lap; with teleportFinish on it is
/// sent to teleportPosition, heading along teleportDirection.
/// </summary>
public class LevelFinish : MonoBehaviour
{
    [SerializeField] private bool teleportFinish;

    [SerializeField] private Transform teleportPosition;

    [SerializeField] private Vector3 teleportDirection = Vector3.right;

    private void OnTriggerEnter(Collider other)
    {
        Controller controller = other.GetComponent<Controller>();

        if (controller != null)
            controller.OnLapFinished(this);
    }

    public bool IsTeleportFinish()
    {
        return teleportFinish;
    }

    public Vector3 GetTeleportPosition()
    {
        return teleportPosition.position;
    }

    public Vector3 GetTeleportDirection()
    {
        return teleportDirection;
    }
}
