// The start: does Unity's part. It makes in code what the game's scene would hold, then runs the
// stand-in host's frame loop for 12 seconds of game time and prints the scene once a second.
using System;
using UnityEngine;
public static class Program
{
    // The player, the referee, the opponent prefab and the lane, as the scene holds them.
    public static DefendersScript Lane()
    {
        var referee = new GameObject();
        referee.AddComponent<Animator>().Play("ref_crab");
        var player = new GameObject();
        player.AddComponent<Animator>().Play("player_run");
        player.AddComponent<TestScript>().referee = referee.transform;
        var prefab = new GameObject();
        prefab.AddComponent<AudioSource>();
        var body = new GameObject();
        body.AddComponent<Animator>();
        body.transform.parent = prefab.transform;
        DefendersScript lane = new GameObject().AddComponent<DefendersScript>();
        lane.player = player.transform;
        lane.defenderPrefab = prefab.transform;
        lane.stopPosition = 2.5f;
        lane.buzzerSound = new AudioClip();
        return lane;
    }
    public static string StateOf(Transform target)
    {
        return target.GetComponent<Animator>().state ?? "default";
    }
    static void Main()
    {
        DefendersScript lane = Lane();
        new GameObject().AddComponent<AdManagerScript>();
        int frames = 0;
        Host.Run(12f, 1f / 30f, () =>
        {
            if (++frames % 30 == 0)
            {
                Transform opponent = lane.nextPlayerObject.transform;
                Console.WriteLine($"t={Time.time:0}s lives={LivesScript.lives} opponent x={opponent.position.x:0.00} {StateOf(opponent.GetChild(0))}"
                    + $" player={StateOf(lane.player)} referee={StateOf(lane.player.GetComponent<TestScript>().referee)}");
            }
        });
    }
}
