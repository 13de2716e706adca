/*
 * Fires a sprite in a straight line from the origin toward a target at constant speed. On a
 * trigger hit it either destroys itself or, if sticky, sticks to what it hit. Setup must come
 * first: it places the sprite, orients it and fixes the direction. A stuck projectile stops
 * moving, and after stickDuration it starts its ObjectMove and removes this component, leaving the
 * object to scroll away with the road.
 */
using UnityEngine;

public class LinearProjectile : MonoBehaviour
{
    private GameplayController gameplay;

    public float speed = 5f;
    public GameObject hitEffect;
    public float stickDuration = 2f;
    public bool sticky = false;

    bool moving = true;

    Vector3 target;
    Vector3 direction;

    public AudioClip hitSound;

    float sticked;

    public void Setup(GameplayController gp, Vector3 originPos, Vector3 targetPos)
    {
        gameplay = gp;
        transform.position = originPos;
        target = targetPos;
        direction = (target - transform.position).normalized;
        Quaternion rot = Quaternion.identity;
        // The angle toward the target plus 180° turns the sprite's local x axis away from the
        // target; aiming straight right gives 180°.
        rot.eulerAngles = new Vector3(0f, 0f, 180f + (Mathf.Rad2Deg * Mathf.Atan2(target.y - transform.position.y, target.x - transform.position.x)));
        transform.rotation = rot;
    }

    void Start()
    {
        if (!gameplay)
        {
            Debug.LogError(gameObject.name + " must call Setup first!");
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Passes through other bullets, projectiles and obstacles without reacting.
        if (other.CompareTag("Bullet") || other.CompareTag("Projectile") || other.CompareTag("Obstacle"))
        {
            return;
        }

        if (hitEffect)
        {
            Instantiate(hitEffect, transform.position, Quaternion.identity);
        }

        if (sticky)
        {
            moving = false;
            transform.parent = other.transform;
            sticked = Time.timeSinceLevelLoad;
            // Removing the collider keeps a stuck projectile from reporting further hits.
            Destroy(GetComponent<CircleCollider2D>());
        }
        else
        {
            Destroy(gameObject);
        }
        // Played on an object of its own that outlives this one; at the camera it is heard in full.
        AudioSource.PlayClipAtPoint(hitSound, Camera.main.transform.position);
    }

    void Update()
    {
        if (!moving)
        {
            if (Time.timeSinceLevelLoad - sticked > stickDuration)
            {
                GetComponent<ObjectMove>().isMoving = true;
                Destroy(this);
            }
        }
        else
        {
            transform.position += direction * speed * Time.deltaTime;

            // Removed once its x plus its sprite width lies left of -screenWidth/2, taken as the
            // left screen edge.
            if (transform.position.x + GetComponent<SpriteRenderer>().bounds.size.x < -gameplay.GetScreenWidth() / 2f)
            {
                Destroy(gameObject);
            }
        }
    }
}
