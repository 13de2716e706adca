/*
 * Runs the player's car: input, lane changes, water-splash shots, collisions, pickups and death.
 * Setup applies the chosen CarLevel, which sets the animator, max lives, shot damage and spacing,
 * and whether rocks can be destroyed. Without a GameplayController, Setup stops after the
 * animator, and Update only moves the car right when immortal is set. An attack press sets the
 * start point of a volley. Each SpawnSplash call then places one shot further right, until ammo
 * runs out or BlockSplash is called. When lives run out, Update stops the gameplay and removes
 * this component.
 */
using UnityEngine;
using System;

public class PlayerController : MonoBehaviour
{
	[Serializable]
    public struct CarLevel
    {
		public RuntimeAnimatorController	controller;
		/// <summary>
		/// Gap between consecutive splashes, as a fraction of the splash sprite's width.
		/// </summary>
		public float						splashesDistanceKoeff;
		public int							fuelCapacity;
		public float						fuelLitersPerKm;
		public int							maxLives;
		public int							weaponDamage;
		public bool							canDestroyRocks;
		public int							cost;
    }

    private Animator animator;
    private GameplayController gameplay;
    private AudioSource audioSource;
    private int attackId;
	private int destroyId;
	private int upId;
	private int downId;
	private int bounceUpId;
	private int bounceDownId;

	public AudioClip shootSound;
	public AudioClip noAmmoSound;
	public AudioClip dieSound;
	public AudioClip collisionSound;
	public AudioClip coinSound;
	public AudioClip powerupSound;
	public AudioClip steerSound;
	public GameObject splash;
	public Transform firstSplashPos;
	[Header("Upgrades")]
	public CarLevel[] carLevels;
	/// <summary>
	/// Index into carLevels, set by Setup.
	/// </summary>
	private uint level;
	[Header("Debug")]
	public bool immortal;

    /// <summary>
    /// Set by BlockSplash when a solid obstacle absorbs a bullet, and cleared at each new attack.
    /// </summary>
    private bool splashBlocker;
    private Vector3 initialSplashPos;
    private Vector3 nextSplashPos;
    /// <summary>
    /// Set while the car stands against an enemy; a down press on the last lane then moves up
    /// instead.
    /// </summary>
    private bool enemyCollisionStay;

    private LivesContainer lives;
    private BasicMovement move;
    
	public uint GetCarLevel() {
		return level;
	}

    public void Setup(GameplayController gp, uint level) {
    	this.gameplay = gp;
		this.level = level;
		this.animator = GetComponent<Animator>();
		animator.runtimeAnimatorController = carLevels[level].controller;
    	if (!gameplay)
    		return;
    	GetComponent<BasicMovement>().Setup(gp);
 		// Stored relative to the car so it can be added to the car's later position when an attack
 		// starts.
 		initialSplashPos = firstSplashPos.position - transform.position;
        this.move = GetComponent<BasicMovement>();
		audioSource = GetComponent<AudioSource>();
        this.lives = GetComponent<LivesContainer>();
        lives.maxLives = carLevels[level].maxLives;
        attackId = Animator.StringToHash("attack");
        destroyId = Animator.StringToHash("destroy");
        upId = Animator.StringToHash("up");
        downId = Animator.StringToHash("down");
        bounceUpId = Animator.StringToHash("bounceUp");
        bounceDownId = Animator.StringToHash("bounceDown");
        enemyCollisionStay = false;
    }
    
    public bool IsFat() {
		return carLevels[level].canDestroyRocks;
    }
    
	public int GetCollisionDamage() {
		// Half the weapon damage, at least 1: damage 1 gives 0.5, so 1; damage 3 gives 1.5,
		// rounded to 2; damage 5 gives 2.5, rounded to even, so 2.
		float d = carLevels[level].weaponDamage / 2.0f;
		return d < 1.0f  ? 1 : Mathf.RoundToInt(d);
	}

    void OnTriggerStay2D(Collider2D other) {
		if (other.CompareTag("Enemy")) {
			// Staying against an enemy repeats the entry logic each physics step; a car also
			// pushes the player to another lane, with the direction negated for the animation.
			OnTriggerEnter2D(other);
			if (other.GetComponent<BasicEnemyAI>().isCar) {
                SetBounceAnimation(-move.BounceToAnotherLane());
			}
		}
	}
	
	private void SetBounceAnimation(int direction) {
		// -1 plays bounceDown and 1 plays bounceUp; any other value plays no animation, but the
		// collision sound plays in every case.
		if (direction == -1) {
			animator.SetTrigger(bounceDownId);
		}
		else if (direction == 1) {
			animator.SetTrigger(bounceUpId);
		}
		audioSource.PlayOneShot(collisionSound);
	}

    void OnTriggerEnter2D(Collider2D other) {
        // Physical projectiles or bullets, or a solid obstacle, when not immortal; when immortal,
        // these contacts fall through to the enemy and bonus checks.
        if (!immortal && ((other.CompareTag("Projectile") || other.CompareTag("Bullet"))
		 && other.GetComponent<DamageBringer>().damage == DamageBringer.Type.Physical
		 || other.CompareTag("Obstacle") && other.GetComponent<Obstacle>().type == Obstacle.Type.Solid)) {
			if (other.CompareTag("Projectile")
			 || other.CompareTag("Bullet")) {
				lives.ApplyDamage(other.GetComponent<DamageBringer>().amount);
			}
			else if (other.CompareTag("Obstacle")) {
				// Cars that can destroy rocks take no damage here; Obstacle applies one point of
				// damage to them itself.
				if (!carLevels[level].canDestroyRocks) {
					lives.Kill();
				}
			}
		}
		else if (other.CompareTag("Enemy")) {
			// Hitting an enemy while changing lanes sends the car back; contact while standing
			// only records it.
			if (move.IsMoving()) {
                SetBounceAnimation(move.BounceBack());
                enemyCollisionStay = false;
            }
            else {
                enemyCollisionStay = true;
            }
        }
		else if (other.CompareTag("Bonus") && gameplay) {
			var bonus = other.GetComponent<BonusContainer>();
			gameplay.ApplyBonus(bonus, other.transform.position);
			if (bonus.type == BonusContainer.Type.Coin) {
				audioSource.PlayOneShot(coinSound);
			}
			else {
				audioSource.PlayOneShot(powerupSound);
			}
			Destroy(other.gameObject);
		}
    }
    
    public void BlockSplash() {
		splashBlocker = true;
    }
    
    public void SpawnSplash() {
    	// Each call uses one ammo through UseAmmo; a blocked volley or a false result spawns
    	// nothing.
    	if (splashBlocker || !gameplay.UseAmmo())
    		return;
		audioSource.PlayOneShot(shootSound);
    	var go = Instantiate(splash, nextSplashPos, Quaternion.identity);
    	go.GetComponent<DamageBringer>().amount = carLevels[level].weaponDamage;
    	// The next shot moves right by sprite width times splashesDistanceKoeff, e.g. width 1.2
    	// and 0.5 gives 0.6 per shot.
    	nextSplashPos += new Vector3(splash.GetComponent<SpriteRenderer>().bounds.size.x * carLevels[level].splashesDistanceKoeff, 0, 0);
    }

    void Update() {
		if (!gameplay) {
			if (immortal) {
				transform.position += new Vector3(7.5f * Time.deltaTime, 0, 0);
			}
			return;
        }
        // Death order: drop stuck projectiles, play destroy, raise the sorting order, stop
        // gameplay and play the sound; Destroy(this) removes only this component, so the object
        // and its animation remain.
        if (!immortal && lives.IsDead()) {
            ParabolicProjectile.DropEverySticked(transform);
	    	animator.SetTrigger(destroyId);
	    	var renderer = GetComponent<SpriteRenderer>();
	    	renderer.sortingOrder++;
		    gameplay.Stop();
			audioSource.PlayOneShot(dieSound);
			Destroy(this);
			return;
        }
        
        var playerPos = Camera.main.WorldToScreenPoint(transform.position);
        // Clicks on the right half of the screen shoot; clicks on the left half steer up or down,
        // depending on whether they are above the car's screen y.
        bool attackInput = Input.GetKeyDown(KeyCode.Space) || (Input.GetMouseButtonDown(0) && Input.mousePosition.x >= Screen.width / 2);
		bool upInput = Input.GetKeyDown(KeyCode.UpArrow) || (Input.GetMouseButtonDown(0) && Input.mousePosition.x < Screen.width / 2 && Input.mousePosition.y > playerPos.y);
		bool downInput = Input.GetKeyDown(KeyCode.DownArrow) || (Input.GetMouseButtonDown(0) && Input.mousePosition.x < Screen.width / 2 && Input.mousePosition.y <= playerPos.y);

        if (attackInput) {
            // A new attack is ignored while the attack state is playing, so a volley cannot
            // restart midway.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("attack")) {
            	if (gameplay.Ammo() > 0) {
		            animator.SetTrigger(attackId);
		            // The volley starts from move.UpcomingPosition plus the stored offset.
		            nextSplashPos = move.UpcomingPosition() + initialSplashPos;
		            splashBlocker = false;
            	}
            	else {
					audioSource.PlayOneShot(noAmmoSound);
            	}
            }
        }

        // A bounce blocks steering but not shooting, since the attack is handled first.
        if (move.IsBouncing()) {
            return;
        }

        // Lanes are counted from NextLane, so presses made during a lane change build on the
        // target lane; up stops at Lane.One.
        if (upInput && move.NextLane() != BasicMovement.Lane.One) {
            move.GoToLane(move.NextLane() - 1);
            animator.SetTrigger(upId);
			audioSource.PlayOneShot(steerSound);
        }
        if (downInput) {
            if (move.NextLane() != BasicMovement.MaxLane()) {
                move.GoToLane(move.NextLane() + 1);
                animator.SetTrigger(downId);
				audioSource.PlayOneShot(steerSound);
            }
            else if (enemyCollisionStay) {
                move.GoToLane(move.NextLane() - 1);
                animator.SetTrigger(upId);
				audioSource.PlayOneShot(steerSound);
            }
        }

        // Cleared every frame; the trigger callbacks set it again while the contact lasts.
        enemyCollisionStay = false;
    }
}
