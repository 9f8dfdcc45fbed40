using UnityEngine;
public class LivesScript : MonoBehaviour
{
    public static int lives = 3;
    // Whether a Chartboost interstitial is on screen, as AdManagerScript reports it.
    public static bool showingInterstitial = false;
    public static void StartShowingInterstitial()
    {
        showingInterstitial = true;
    }
    public static void FailedInterstitial()
    {
        showingInterstitial = false;
    }
}
