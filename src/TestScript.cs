/*
 * GameOver switches the player's animator to the caught state.
 */
using UnityEngine;
public class TestScript : MonoBehaviour
{
    public Transform referee;
    public void GameOver()
    {
        GetComponent<Animator>().Play("player_caught");
    }
}
