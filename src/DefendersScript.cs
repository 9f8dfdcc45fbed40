using UnityEngine;
using UnityEngine.Advertisements;
public class DefendersScript : MonoBehaviour
{
    public Transform player; //assume parent
    public Transform defenderPrefab;
    public float stopPosition; //about 2.5 when player death zone is at -3
    //variables for current lane
    //this can be made into a list if you want to stack 2 attackers per lane
    public GameObject nextPlayerObject;
    float nextPlayer = 0; //x pos, can be negative
    public bool nextPlayerAlive = false;
    bool nextPlayerScored = false;
    float playerTimer;
    int playerCount = 0;
    int playerRunState = 0; //0 = standing, 1 = ready to run
    float nextPlayerSpeed = 1.5f;
    Animator playerAnimator;
    bool isRunner = false;
    bool willSlide = false;
    public bool isSliding = false;
    int runners = 0;
    public AudioClip buzzerSound;
    void Start()
    {
        playerAnimator = player.GetComponent<Animator>();
    }
    // Update is called once per frame
    void Update()
    {
        AnimatorStateInfo animState = playerAnimator.GetCurrentAnimatorStateInfo(0);
        if ((animState.IsName("player_run")) || (animState.IsName("player_runbite")))
        {
            // Nothing scrolls before the first spawn, which happens in the first Update because
            // playerTimer starts at 0.
            if (playerCount > 0)
            {
                // The timer runs down at the scroll speed, so it measures distance, not time: 6
                // units of scroll, about 2 seconds of running, between spawns.
                transform.Translate(-Time.deltaTime * 3f, 0, 0);
                playerTimer -= Time.deltaTime * 3f;
                if (!isRunner)
                {
                    if (playerTimer < 0)
                    {
                        playerTimer = 0;
                    }
                    if (nextPlayerAlive)
                    {
                        // nextPlayer is the local x from spawn, so this is the opponent's world x.
                        // With stopPosition 2.5, 5 + (-2.6) = 2.4 pushes the lane back 0.1, so
                        // the opponent stops exactly at stopPosition.
                        if (nextPlayer + this.transform.position.x < stopPosition)
                        {
                            //hold
                            transform.Translate(stopPosition - (nextPlayer + this.transform.position.x), 0, 0);
                            playerAnimator.Play("player_idle");
                        }
                    }
                }
                else
                {
                    //if runner, move
                    if (nextPlayerAlive)
                    {
                        // With stopPosition 2.5, a sliding runner starts its slide past 6.25 and
                        // from then on moves 1 unit/s faster.
                        if (nextPlayerObject.transform.position.x < (stopPosition * 2.5))
                        {
                            if (willSlide && !isSliding)
                            {
                                isSliding = true;
                                nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_slide");
                            }
                        }
                        if (isSliding)
                        {
                            nextPlayerObject.transform.Translate(-Time.deltaTime * (nextPlayerSpeed + 1f), 0, 0);
                        }
                        else
                        {
                            nextPlayerObject.transform.Translate(-Time.deltaTime * (nextPlayerSpeed), 0, 0);
                        }
                    }
                    if (!isSliding)
                    {
                        // With stopPosition 2.5, the referee is distracted only while a
                        // non-sliding runner is between -0.625 and 1.875.
                        if (nextPlayerObject.transform.position.x < (stopPosition * 0.75f) && nextPlayerObject.transform.position.x > (stopPosition * -0.25f))
                        {
                            //attackers are closed at mouth, referee distracted
                            AnimatorStateInfo refState = player.GetComponent<TestScript>().referee.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                            if (refState.IsName("ref_crab"))
                            { player.GetComponent<TestScript>().referee.GetComponent<Animator>().Play("ref_crab_distracted"); }
                        }
                        else
                        {
                            //attackers are open at mouth, referee can see
                            AnimatorStateInfo refState = player.GetComponent<TestScript>().referee.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                            if (refState.IsName("ref_crab_distracted"))
                            { player.GetComponent<TestScript>().referee.GetComponent<Animator>().Play("ref_crab"); }
                        }
                    }
                }
                if (nextPlayerObject.transform.position.x < -stopPosition)
                {
                    // Keeps one opponent from costing more than one life.
                    if (!nextPlayerScored)
                    {
                        //checks done at the end of 6 seconds to determine if player was attacked by this attacker
                        AnimatorStateInfo attackerState = nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                        if (!attackerState.IsName("def_die"))
                        {
                            if (!attackerState.IsName("def_rat"))
                            {
                                // Dying, def_rat and sliding opponents cost no life.
                                if (!willSlide)
                                {
                                    nextPlayerScored = true;
                                    LivesScript.lives--;
                                    nextPlayerObject.GetComponent<AudioSource>().PlayOneShot(buzzerSound, 0.8f);
                                    if (LivesScript.lives <= 0)
                                    { player.GetComponent<TestScript>().GameOver(); }
                                }
                            }
                        }
                    }
                }
            }

        }
        else if (animState.IsName("player_caught"))
        {
            //game over, if in running lane, attacker rushes to player
            if (!nextPlayerScored && (isRunner || nextPlayerAlive))
            {
                // Runners end at -stopPosition * 2.5, standing ones just past the referee.
                float caughtX = -stopPosition * 2.5f;
                if (!isRunner)
                { caughtX = player.GetComponent<TestScript>().referee.position.x + 0.8f; }
                // It moves left at 8/s and right at 3/s, with a 0.1 band so it settles at caughtX
                // instead of jittering.
                if (nextPlayerObject.transform.position.x > caughtX)
                {
                    nextPlayerObject.transform.Translate(-Time.deltaTime * 8f, 0, 0);
                }
                if (nextPlayerObject.transform.position.x < (caughtX - 0.1f))
                {
                    nextPlayerObject.transform.Translate(Time.deltaTime * 3f, 0, 0);
                }
                if (nextPlayerObject.transform.position.y < 0.45f)
                {
                    nextPlayerObject.transform.Translate(0, Time.deltaTime * 1f, 0);
                }
                if (nextPlayerObject.transform.position.z < 0.9f)
                {
                    nextPlayerObject.transform.Translate(0, 0, Time.deltaTime * 2f);
                }
            }
            else if (isRunner)
            {
                if (nextPlayerObject.transform.position.x > -6f)
                {
                    nextPlayerObject.transform.Translate(-Time.deltaTime * (nextPlayerSpeed), 0, 0);
                }
            }
        }
        else
        {
            //randomly, attackers in the same lane check themselves
            if (!isRunner)
            {
                if (nextPlayerAlive)
                {
                    //randomly, attacker checks itself for bugomen
                    if (Random.Range(0, 200) == 0)
                    {
                        // Only once the lane has scrolled since the last spawn, which sets the
                        // timer to 6.
                        if (playerTimer < 6)
                        {
                            AnimatorStateInfo attackerState = nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                            if (!attackerState.IsName("def_dodge"))
                            {
                                nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_dodge");
                            }
                        }
                    }
                }
            }            
        }
        if (playerTimer <= 0)
        {
            float attackOffset = 0;
            float attackZ = 0;

            willSlide = false;
            isSliding = false;
            //see if we will spawn a running attacker
            isRunner = (Random.Range(0, 100) > 25 || runners < 5);
            // This is tested before the increment, so at most 11 runners come in a row, then a
            // standing one resets the streak.
            if (runners > 10) { isRunner = false; } //force stop
            if (isRunner)
            {
                runners++;
                attackOffset = 0.1f;
                attackZ = 0.4f;
                // About 9% of runners slide.
                willSlide = Random.Range(0, 100) > 90;
            }
            else
            {
                runners = 0;
            }

            playerTimer = 6f;
            // Spawn x grows by 6 per opponent while the lane scrolls about 6 per spawn, so each
            // opponent appears near the same world x, about 5 ahead of where the lane started.
            var defClone = Instantiate(defenderPrefab, new Vector3(this.transform.position.x + 5 + (6 * playerCount), attackOffset, attackZ), Quaternion.identity);
            // Parenting makes the lane scroll carry the opponent; runner moves are added on top.
            defClone.parent = this.transform;
            playerCount++;
            nextPlayerAlive = true;
            nextPlayer = defClone.localPosition.x;
            nextPlayerObject = defClone.gameObject;
            nextPlayerScored = false;

            // Float Range includes both ends.
            nextPlayerSpeed = Random.Range(0.75f, 2.2f);
            //willing to rush the player?
            if (isRunner)
            {
                if (!willSlide) { 
                    nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_run"); 
                }
                else
                { 
                    nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_run_slide"); 
                }
            }
        }
    }
    public void ContinuingGame()
    {
        //if the first one is a wanderer, just set it to run
        isRunner = true;
    }
    bool AliveAndInRange()
    {
        if (nextPlayerAlive)
        {
            //If bite, and defender alive
            if (nextPlayerObject.transform.position.x < (stopPosition*0.8f))
            {
                if (nextPlayerObject.transform.position.x > (-stopPosition * 0.3f))
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool KillRunner()
    { 
        if (nextPlayerAlive)
        {
            //If runner, then can kill
            //check range is different for checking for bugoman
            if (isRunner)
            {
                // The runner kill range is wider than the bite range: -1.25 to 3.75 with
                // stopPosition 2.5.
                if (nextPlayerObject.transform.position.x < (stopPosition * 1.5f))
                {
                    if (nextPlayerObject.transform.position.x > (-stopPosition * 0.5f))
                    {
                        // A sliding runner is not killed, but the call still returns true.
                        if (!isSliding)
                        {
                            nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_die");
                            nextPlayerObject.GetComponent<AudioSource>().Play();
                            nextPlayerAlive = false;
                        }
                        return true;
                    }
                }
            }
        }
        return false;
    }
    public bool IsBiteSafe()
    {
        //safe bites means bite, but do not kill
        if (AliveAndInRange())
        { //and not sliding
            return !isSliding;
        }
        return false;
    }
    public void KillNextPlayer()
    {
        // There is no range check; repeat calls do nothing once the opponent is dead.
        if (nextPlayerAlive)
        {
            nextPlayerObject.transform.GetChild(0).GetComponent<Animator>().Play("def_die");
            nextPlayerObject.GetComponent<AudioSource>().Play();
            nextPlayerAlive = false;
        }
    }
}
