/*
 * Decides what a road obstacle does when something enters its trigger, based on its type. Solid
 * obstacles absorb bullets and stop the player's current volley. They break on contact with a fat
 * enemy or a rock-destroying player, dealing one point of damage, and a bonus touching them also
 * removes them. Oil bounces the player, or a car enemy that isn't fat, to another lane. Explodable
 * obstacles blow up on any contact except a bonus or an enemy that isn't a car, and may drop a
 * random bonus. Setup must run before Start, and the obstacle removes itself from the gameplay
 * list when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
	private BasicMovement.Lane lane;
	public enum Type { Solid, Oil, Explodable };
	public Type type;
	public bool doubleLaned = false;
	public GameObject particles;
	public GameObject explosion;
	public GameObject[] bonuses;
	public Transform origin;
	public AudioClip collisionSound;
	private AudioSource audioSource;
	private GameplayController gameplay;

	public void Setup(BasicMovement.Lane lane, GameplayController gp) {
		this.lane = lane;
		this.gameplay = gp;
		GetComponent<ObjectMove>().Setup(gp);
	}
	
	public BasicMovement.Lane GetLane() {
		return lane;
	}

	void Start() {
		if (!gameplay)
			Debug.LogError(gameObject.name + " must call Setup first!");
		audioSource = GetComponent<AudioSource>();
	}
	
	void OnDestroy() {
		gameplay.Obstacles().Remove(gameObject);
	}

	void OnTriggerEnter2D(Collider2D other) {
		bool collisionEffect = false;
		switch (type) {
		case Type.Solid: {
			if (other.CompareTag("Bullet")) {
				Destroy(other.gameObject);
				// BlockSplash stops the remaining splashes of the volley that fired this bullet.
				gameplay.Player().GetComponent<PlayerController>().BlockSplash();
			}
			else {
				if ((other.CompareTag("Enemy") && other.GetComponent<BasicEnemyAI>().isFat) 
				 || (other.CompareTag("Player") && other.GetComponent<PlayerController>().IsFat())) {
					other.GetComponent<LivesContainer>().ApplyDamage(1);
					Destroy(gameObject);
					collisionEffect = true;
				}
				else if (other.CompareTag("Bonus")) {
					Destroy(gameObject);
				}
			}
		} break;
		case Type.Oil: {
			if ((other.CompareTag("Player") && other.GetComponent<PlayerController>()) 
			 || (other.CompareTag("Enemy") && other.GetComponent<BasicEnemyAI>().isCar && !other.GetComponent<BasicEnemyAI>().isFat)) {
				// The sign of the bounce picks the animation: negative plays "up", positive plays
				// "down" and zero plays "mess".
				int bounce = other.GetComponent<BasicMovement>().BounceToRandomLane();
				var animator = other.GetComponent<Animator>();
				if (bounce < 0)
					animator.SetTrigger("up");
				else if (bounce > 0)
					animator.SetTrigger("down");
				else
					animator.SetTrigger("mess");
			}
		} break;
		case Type.Explodable: {
			if (other.CompareTag("Bonus")) {
				Destroy(other.gameObject);
			}
			else {
				if (other.CompareTag("Enemy") && !other.GetComponent<BasicEnemyAI>().isCar)
					return;
				var exp = Instantiate(explosion, transform.position, Quaternion.identity);
				exp.GetComponent<ObjectMove>().Setup(gameplay);
				if (bonuses.Length > 0) {
					var bonus = Instantiate(bonuses[Random.Range(0, bonuses.Length)], transform.position, Quaternion.identity);
					bonus.GetComponent<ObjectMove>().Setup(gameplay);
				}
				Destroy(gameObject);
				collisionEffect = true;
			}
		} break;
		}
		
		// The sound plays on every trigger entry that reaches this point, including contacts that
		// had no effect.
		if (collisionSound && audioSource) {
			audioSource.PlayOneShot(collisionSound);
		}
		
		if (particles) {
			// Particles are parented to the obstacle when it survives and left in world space when
			// it was destroyed, so they are not removed along with it.
			if (!other.CompareTag("Enemy") || other.GetComponent<BasicEnemyAI>().isCar)
				Instantiate(particles, transform.position, Quaternion.identity, collisionEffect ? null : transform);
		}
	}
}
