using UnityEngine;

/// <summary>
/// A coin on a coin path. Only the player's runner collects it; AI runners pass through.
/// </summary>
public class Coin : MonoBehaviour
{
    public CoinType type;

    public Transform goldTransform;

    private void OnTriggerEnter(Collider other)
    {
        Controller controller = other.GetComponent<Controller>();

        if (controller != null && !controller.isAIPlayer)
        {
            CoinManager.instance.PoolCoin(this);
            controller.UpdateCoinCount();
        }
    }
}
