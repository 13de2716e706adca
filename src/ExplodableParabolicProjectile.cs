/*
 * Flies a projectile from an origin to a target along an arc while a ground shadow shrinks beneath
 * it, then spawns an explosion and destroys itself. Setup must run before the first Update: it
 * shifts the projectile and shadow by the origin, stores the target and direction, and picks the
 * speed along the path. Each Update moves projectile and shadow along the same straight line, adds
 * a vertical arc term only to the projectile, spins it, and fades in the destination mark. It
 * explodes once within tolerance of the target.
 */
using UnityEngine;

public class ExplodableParabolicProjectile : MonoBehaviour
{
    /// <summary>
    /// Multiplies the larger per-frame step to give the arrival radius, so the radius grows with
    /// the frame's step size.
    /// </summary>
    private const float destinationToleranceKoeff = 2f;
    private const float rotationSpeedKoeff = 100f;

    private GameplayController gameplay;
    public GameObject explosion;
    public Transform explosionPos;
    public GameObject projectile;
    public GameObject shadow;
    public GameObject destinationMark;
    public bool DoBlinkDestinationMark;

    private Vector3 target;
    private Vector3 direction;

    private float extremum;

    private float angleZ;

    private Vector3 shadowDefaultScale;

    private float screenHeight;

    public float speed = 0.5f;
    public float maxShadowSizeDecrease = 2f;
    private float linearSpeed;

    public float minimalAirTime;

    public AudioClip explodeSound;

    private float initialDist;

    public void Setup(GameplayController gp, Vector3 originPos, Vector3 targetPos)
    {
        gameplay = gp;
        screenHeight = gameplay.GetScreenHeight();
        // The projectile's placement in the prefab is kept as an offset from the origin, and z is
        // forced to 0.
        projectile.transform.position = new Vector3(projectile.transform.position.x + originPos.x, projectile.transform.position.y + originPos.y, 0f);
        target = targetPos;
        direction = (target - projectile.transform.position).normalized;
        // Half the horizontal span marks the top of the arc, where the vertical term in Update
        // passes through zero.
        extremum = Mathf.Abs(projectile.transform.position.x - target.x) / 2f;
        float distance = Vector3.Distance(originPos, targetPos);
        initialDist = distance;
        // Slows the flight so it lasts at least minimalAirTime: distance 2 at speed 0.5 takes 4 s,
        // so with minimalAirTime 5 linearSpeed becomes 0.4.
        if (distance / speed < minimalAirTime)
        {
            linearSpeed = distance / minimalAirTime;
        }
        else
        {
            linearSpeed = speed;
        }
        shadowDefaultScale = shadow.transform.localScale;
        // Taken after the projectile was moved, so the shadow keeps its prefab offset from the
        // projectile.
        shadow.transform.position += projectile.transform.position;
        if (destinationMark)
        {
            destinationMark.transform.position = targetPos;
        }
    }

    private void Start()
    {
        if (!gameplay)
        {
            Debug.LogError(gameObject.name + " must call Setup first!");
        }
    }

    private void Update()
    {
        Vector2 currentPos = new Vector2(projectile.transform.position.x, projectile.transform.position.y);
        Vector2 destination = new Vector2(target.x, target.y);
        float distanceToDestination = (currentPos - destination).magnitude;

        // Runs from 1 at the start, through 0 at the midpoint, to -1 at the target, so the added
        // vertical term first lifts and then lowers the projectile. With extremum 2: |dx| 4 gives
        // 1, 2 gives 0, 0 gives -1. A throw straight up or down has no arc.
        float magnitude = extremum > 0f ? (Mathf.Abs(projectile.transform.position.x - target.x) - extremum) / extremum : 0f;

        // x moves the object along the path; y comes from the unreduced speed and scales only the
        // arc term, so slowing linearSpeed does not flatten the arc's rate.
        Vector2 velocity = new Vector2(linearSpeed, speed) * Time.deltaTime;
        projectile.transform.position += new Vector3(direction.x * velocity.x, direction.y * velocity.x + magnitude * velocity.y, 0f);
        shadow.transform.position += new Vector3(direction.x * velocity.x, direction.y * velocity.x, 0f);

        // The shadow shrinks in proportion to the projectile's height above it as a share of
        // screen height; a full screen height of gap removes maxShadowSizeDecrease from each axis.
        float scaleDecrease = maxShadowSizeDecrease / screenHeight * Mathf.Abs(shadow.transform.position.y - projectile.transform.position.y);
        Vector2 newShadowScale = new Vector2(shadowDefaultScale.x - scaleDecrease, shadowDefaultScale.y - scaleDecrease);
        shadow.transform.localScale = new Vector3(newShadowScale.x, newShadowScale.y, shadowDefaultScale.z);

        // Destroy takes effect at the end of the frame, so the rotation and fade below still run
        // this frame.
        if (distanceToDestination < Mathf.Max(velocity.x, velocity.y) * destinationToleranceKoeff)
        {
            projectile.transform.rotation = Quaternion.identity;
            var explosionObject = Instantiate(explosion, explosionPos.position, Quaternion.identity);
            explosionObject.GetComponent<ObjectDestroy>().bornSound = explodeSound;
            explosionObject.GetComponent<AudioSource>().PlayOneShot(explosionObject.GetComponent<ObjectDestroy>().bornSound);
            // Gives the explosion the gameplay reference before its Start runs, so it can scroll
            // with the road.
            explosionObject.GetComponent<ObjectMove>().Setup(gameplay);
            Destroy(gameObject);
        }

        // The angle accumulates, spinning the projectile clockwise at speed × 100 degrees per
        // second.
        angleZ -= Time.deltaTime * speed * rotationSpeedKoeff;
        projectile.transform.rotation = Quaternion.Euler(0f, 0f, angleZ);
        if (destinationMark && DoBlinkDestinationMark)
        {
            // Alpha rises from about 0 at launch to 1 at the target as the remaining distance
            // shrinks.
            destinationMark.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1 - (distanceToDestination / initialDist));
        }
    }
}
