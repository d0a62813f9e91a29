using UnityEngine;

/// <summary>
/// Keeps the camera on the player's runner, leading along its camera direction, at zDistance.
/// </summary>
public class CameraFollower : MonoBehaviour
{
    [SerializeField] private Vector3 offset = new Vector3(0, 3, 0);

    [SerializeField] private float zDistance = -15f;

    [SerializeField] private float lead = 3f;

    private void LateUpdate()
    {
        Controller player = GameManager.Instance.players[0];

        Vector3 position = player.transform.position + offset + player.GetCamDirection() * lead;
        position.z = zDistance;

        transform.position = position;
    }

    public void ChangeZDistance(float value)
    {
        zDistance = value;
    }
}
