/*
 * Places a stationary explosive at the origin and lets its ObjectMove scroll it with the road. It
 * explodes on its first trigger contact with anything not tagged Bonus. Setup must run before
 * Start, and the target position is not used.
 */
using UnityEngine;

public class ExplodableStillProjectile : MonoBehaviour
{
    private GameplayController gameplay;

    public GameObject explosion;
    public Transform explosionPos;

    public AudioClip explodeSound;

    public void Setup(GameplayController gp, Vector3 originPos, Vector3 targetPos)
    {
        gameplay = gp;
        transform.position = originPos;
        GetComponent<ObjectMove>().Setup(gp);
    }

    private void Start()
    {
        if (!gameplay)
        {
            Debug.LogError(gameObject.name + " must call Setup first!");
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Bonus"))
        {
            return;
        }

        // The explosion receives the gameplay reference so it scrolls with the scene.
        var explosionObject = Instantiate(explosion, explosionPos.position, Quaternion.identity);
        explosionObject.GetComponent<ObjectDestroy>().bornSound = explodeSound;
        explosionObject.GetComponent<AudioSource>().PlayOneShot(explosionObject.GetComponent<ObjectDestroy>().bornSound);
        explosionObject.GetComponent<ObjectMove>().Setup(gameplay);
        Destroy(gameObject);
    }
}
