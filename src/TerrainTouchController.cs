using UnityEngine;
using com.ootii.Messages;

/// <summary>
/// Sends "OnTerrainTouch" when the player's car hits the terrain, so that LevelController puts it back on the track.
/// </summary>
public class TerrainTouchController : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<RCCCarControllerV2>())
            MessageDispatcher.SendMessage(this, "OnTerrainTouch", collision.gameObject, 0);
    }
}
