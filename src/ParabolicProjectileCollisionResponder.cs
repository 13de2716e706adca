/*
 * Forwards trigger hits on the projectile child, except bullets, projectiles and obstacles, to the
 * parent's ParabolicProjectile as a hit.
 */
using UnityEngine;

public class ParabolicProjectileCollisionResponder : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Bullet") || other.CompareTag("Projectile") || other.CompareTag("Obstacle"))
        {
            return;
        }
        transform.parent.GetComponent<ParabolicProjectile>().DestinationReached(other.gameObject);
    }
}
