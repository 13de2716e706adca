/*
 * Shows damage on a vehicle: it spawns gibs whenever the lives count changes, and every
 * updateInterval it may spawn smoke, or fire at half lives or fewer, at a random point between
 * smokeStart and smokeEnd, parented to the vehicle. It needs a LivesContainer on the same object
 * and stops once that reports dead.
 */
using UnityEngine;

public class VehicleDoSmoke : MonoBehaviour
{
    public enum Type
    {
        Random,
        Timer
    }

    public Type type;

    public GameObject gibs;
    public GameObject smoke;
    public GameObject fire;
    public int probability = 25;

    public Transform smokeStart;
    public Transform smokeEnd;

    public float updateInterval = 0.25f;

    private LivesContainer lives;
    private float tick;
    private int prevLives;

    void Start()
    {
        lives = GetComponent<LivesContainer>();
        prevLives = lives.Lives();
        tick = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        if (lives.IsDead())
        {
            return;
        }
        // Any change in lives, up or down, spawns gibs once.
        if (prevLives != lives.Lives())
        {
            prevLives = lives.Lives();
            if (gibs)
            {
                Instantiate(gibs, transform.position, Quaternion.identity);
            }
        }
        float sinceUpdate = Time.timeSinceLevelLoad - tick;
        if (sinceUpdate < updateInterval)
        {
            return;
        }
        tick = Time.timeSinceLevelLoad;
        // No effect at full lives. In Random mode Random.Range(0, 100) yields 0 to 99, so an
        // effect is spawned for probability of 100 values; 25 gives 25%. Timer mode spawns on
        // every interval.
        if (prevLives == lives.maxLives || (Random.Range(0, 100) >= probability && type == Type.Random))
        {
            return;
        }
        // Integer halving: with maxLives 3 the limit is 1, so 1 life shows fire and 2 lives show
        // smoke.
        Instantiate(prevLives <= lives.maxLives / 2 ? fire : smoke,
            new Vector3(
                Random.Range(smokeStart.position.x, smokeEnd.position.x),
                Random.Range(smokeStart.position.y, smokeEnd.position.y),
                (smokeStart.position.z + smokeEnd.position.z) / 2f),
            Quaternion.identity, transform);
    }
}
