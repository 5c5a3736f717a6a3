using UnityEngine;
using com.ootii.Messages;

/// <summary>
/// The coin: when the player's car enters its trigger it switches itself off and sends "OnCoinPickUp" with its points.
/// </summary>
public class CoinController : MonoBehaviour
{
    public int points;

    void OnTriggerEnter(Collider other)
    {
        if (!other.GetComponent<RCCCarControllerV2>())
            return;
        gameObject.SetActive(false);
        MessageDispatcher.SendMessage(this, "OnCoinPickUp", points, 0);
    }
}
