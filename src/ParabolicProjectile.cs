/*
 * Flies a projectile child along an arc from origin to target, with an optional shadow child and
 * destination mark, and ends the flight as a hit or a miss. Setup places the children and fixes
 * direction and speed. Update advances the arc, enables the child's collider near the target, and
 * calls DestinationReached with null if the projectile arrives without touching anything. The
 * child's collision responder calls it with the object it touched. A sticky projectile then parks,
 * parented to its target on a hit or detached on a miss, and after stickDuration it starts
 * ObjectMove and removes this component.
 */
using UnityEngine;

public class ParabolicProjectile : MonoBehaviour
{
    private GameplayController gameplay;

    public float speed = 5f;
    public bool angleByDirection = true;
    public float stickDuration = 2f;
    public float collisionEnableRadius = 0.5f;

    public GameObject hitEffect;
    public GameObject missEffect;
    public GameObject projectile;
    public GameObject shadow;
    public GameObject destinationMark;
    public bool DoBlinkDestinationMark;

    bool moving = true;

    Vector3 target;
    Vector3 direction;
    Vector3 prevPos;
    Vector3 shadowPos;

    float extremum;

    float angleZ;

    public float shadowOffset = 0.15f;

    private float linearSpeed;

    public float minimalAirTime;

    public bool sticky;

    public AudioClip hitSound;

    private float sticked;

    private float initialDist;

    /// <summary>
    /// The projectile counts as arrived within 1.25 of its larger per-frame step.
    /// </summary>
    private const float destinationToleranceKoeff = 1.25f;
    private const float rotationSpeedKoeff = 100f;

    public void Setup(GameplayController gp, Vector3 originPos, Vector3 targetPos)
    {
        gameplay = gp;
        // ObjectMove only receives the gameplay reference here; it starts moving when the stick
        // time ends.
        ObjectMove objectMove = GetComponent<ObjectMove>();
        if (objectMove)
        {
            objectMove.Setup(gp);
        }
        projectile.transform.position = originPos;
        if (shadow)
        {
            // shadowPos tracks the shadow's ground path on its own, because the shadow's transform
            // also carries a height-based drop.
            shadowPos = originPos;
            shadow.transform.position = shadowPos;
        }
        if (destinationMark)
        {
            destinationMark.transform.position = targetPos;
        }
        target = targetPos;
        direction = (target - originPos).normalized;
        extremum = Mathf.Abs(originPos.x - target.x) / 2f;
        float distance = Vector3.Distance(originPos, targetPos);
        // Keeps at least minimalAirTime of flight: distance 10 at speed 5 takes 2 s, so with
        // minimalAirTime 4 linearSpeed becomes 2.5.
        if (distance / speed < minimalAirTime)
        {
            linearSpeed = distance / minimalAirTime;
        }
        else
        {
            linearSpeed = speed;
        }
        initialDist = distance;
    }

    /// <summary>
    /// Releases every projectile stuck to root that is tagged Sticky. It walks backward because
    /// UnstickNow clears the parent, which removes the child from root and shifts the later
    /// indices.
    /// </summary>
    public static void DropEverySticked(Transform root)
    {
        for (int i = root.childCount - 1; i >= 0; i--)
        {
            Transform obj = root.GetChild(i);
            if (obj.CompareTag("Sticky") && obj.GetComponent<ParabolicProjectile>() != null)
            {
                obj.GetComponent<ParabolicProjectile>().UnstickNow();
            }
        }
    }

    /// <summary>
    /// Moving the stick time back by stickDuration makes the expiry check in Update pass as soon as
    /// any time has elapsed.
    /// </summary>
    private void UnstickNow()
    {
        sticked -= stickDuration;
        transform.parent = null;
    }

    /// <summary>
    /// other is the object that was hit, or null for a miss at the target; it chooses the effect
    /// and, for a sticky projectile, whether to attach.
    /// </summary>
    public void DestinationReached(GameObject other)
    {
        if (other)
        {
            if (hitEffect)
            {
                Instantiate(hitEffect, projectile.transform.position, Quaternion.identity);
            }
        }
        else
        {
            if (missEffect)
            {
                Instantiate(missEffect, projectile.transform.position, Quaternion.identity);
            }
        }

        if (sticky)
        {
            // With the collider removed, the parked projectile reports no further hits.
            Destroy(projectile.GetComponent<CircleCollider2D>());
            if (destinationMark)
            {
                destinationMark.SetActive(false);
            }
            moving = false;
            sticked = Time.timeSinceLevelLoad;
            if (other)
            {
                // Parenting carries the projectile along with the object it hit; the shadow is no
                // longer needed once it has landed.
                transform.parent = other.transform;
                if (shadow)
                {
                    Destroy(shadow);
                }
            }
            else
            {
                // On a miss nothing holds the projectile, so the next Update hands it to
                // ObjectMove right away.
                UnstickNow();
            }
        }
        else
        {
            Destroy(gameObject);
        }
        // Played on an object of its own that outlives this one; at the camera it is heard in full.
        AudioSource.PlayClipAtPoint(hitSound, Camera.main.transform.position);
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
        if (!moving)
        {
            if (Time.timeSinceLevelLoad - sticked > stickDuration)
            {
                transform.parent = null;
                GetComponent<ObjectMove>().isMoving = true;
                Destroy(this);
            }
        }
        else
        {
            Vector3 currentPos = projectile.transform.position;
            Vector2 currentVec2Pos = new Vector2(currentPos.x, currentPos.y);
            Vector2 destination = new Vector2(target.x, target.y);
            float distanceToDestination = (currentVec2Pos - destination).magnitude;

            // The same arc term as before: 1 at launch, 0 at the horizontal midpoint and -1 at the
            // target.
            float magnitude = extremum > 0f ? (Mathf.Abs(currentPos.x - target.x) - extremum) / extremum : 0f;

            Vector2 velocity = new Vector2(linearSpeed, speed) * Time.deltaTime;
            prevPos = currentPos;
            // This is the straight-line step without the arc term; the shadow reuses it.
            Vector3 newPos = new Vector3(direction.x * velocity.x, direction.y * velocity.x, 0f);
            currentPos += newPos + new Vector3(0f, magnitude * velocity.y, 0f);
            projectile.transform.position = currentPos;

            // A disabled collider is switched on only within collisionEnableRadius of the target,
            // so hits are reported only near the landing point.
            if (!projectile.GetComponent<CircleCollider2D>().enabled)
            {
                if (distanceToDestination < collisionEnableRadius)
                {
                    projectile.GetComponent<CircleCollider2D>().enabled = true;
                }
            }

            // After a miss, the rest of this branch still runs this frame.
            if (distanceToDestination < Mathf.Max(velocity.x, velocity.y) * destinationToleranceKoeff)
            {
                DestinationReached(null);
            }

            if (angleByDirection)
            {
                // Current minus previous is the heading, so previous minus current gives the
                // reverse: moving straight right yields 180°, matching the sprite convention.
                angleZ = Mathf.Rad2Deg * Mathf.Atan2(prevPos.y - currentPos.y, prevPos.x - currentPos.x);
            }
            else
            {
                // Without heading-based aiming, the projectile spins clockwise at speed × 100
                // degrees per second.
                angleZ -= Time.deltaTime * speed * rotationSpeedKoeff;
            }
            projectile.transform.rotation = Quaternion.Euler(0f, 0f, angleZ);
            if (shadow)
            {
                shadowPos += newPos;
                Vector3 oldPos = shadow.transform.position;
                // The shadow starts shadowOffset below its path and rises onto it at the target;
                // halfway there it sits shadowOffset / 2 below.
                shadow.transform.position = shadowPos - new Vector3(0f, distanceToDestination / initialDist * shadowOffset, 0f);
                // The shadow turns by its own frame-to-frame movement, using the same
                // reversed-heading convention as the projectile.
                shadow.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * Mathf.Atan2(oldPos.y - shadow.transform.position.y, oldPos.x - shadow.transform.position.x));
            }
            if (destinationMark && DoBlinkDestinationMark)
            {
                // Alpha rises from 0 at launch to 1 at the target.
                destinationMark.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1 - (distanceToDestination / initialDist));
            }
        }
    }
}
