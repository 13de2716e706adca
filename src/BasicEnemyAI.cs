/*
 * Runs one enemy's behaviour each frame. It picks a random horizontal target x (seekPos) by AI
 * type and walks toward it. It arms a timer and sets the animator's attack trigger when the player
 * is in a suitable spot. It dodges by changing lanes when the player sits to its right in the same
 * lane or, for cars, when an obstacle lies ahead. Lane state comes from the sibling BasicMovement
 * and health from LivesContainer, and trigger contacts become damage, bounces or death under a
 * shared hit cooldown. Setup must run before Start, since Start and Update read the controller and
 * the components it caches.
 */
using System;
using UnityEngine;

public class BasicEnemyAI : MonoBehaviour {
    public enum AiType {
        Chaotic,
        Evasion,
        Miner,
        SpearThrower,
        Blocker
    }

    public AiType ai;
    public float aiReactionDelay = 0.75f;
    public float movementSpeed = 0.025f;
    public float secondsBeforeFirstAttack = 1.0f;
    public float secondsBetweenAttacks = 2.0f;
    public GameObject projectile;
    public Transform[] projectilePos;
    public bool isCar;
    public bool isFat;
    public bool canChangeLane = true;

    public AudioClip shootSound;
    public AudioClip dieSound;
    public AudioClip collisionSound;
    public AudioClip hitSound;

    /// <summary>
    /// Minimum seconds between two hits taken, shared by player contacts and bullets or
    /// projectiles.
    /// </summary>
    private const float hitCooldown = 0.5f;
    /// <summary>
    /// Horizontal walking stops once seekPos is within this many frame steps, so the enemy does not
    /// jitter around its target.
    /// </summary>
    private const float distanceTollerance = 4.0f;

    private GameplayController gameplay;
    private LivesContainer lives;
    private Animator animator;
    private BasicMovement move;
    private AudioSource audioSource;

    /// <summary>
    /// World x the enemy walks toward; redrawn by SetSeekPos after attacks and most collisions.
    /// </summary>
    private float seekPos;
    /// <summary>
    /// attackTick, hitTick and lastReactionTick hold Time.timeSinceLevelLoad values that the attack
    /// wait, hit cooldown and reaction delay are measured from.
    /// </summary>
    private float attackTick;
    private float hitTick;
    private float lastReactionTick;
    private float reactionCoolDown;
    private bool canAttack;
    private bool isFirstAttack;
    private bool isInvincibleToObstacles;
    
    private int attackId, destroyId, upId, downId, bounceUpId, bounceDownId, ollieId;

    /// <summary>
    /// Spawns the projectile from spawn point idx and aims it according to which projectile
    /// component it carries; a missing spawn point leaves the world origin as the start. Clearing
    /// canAttack makes Update re-arm the wait timer on its next frame, then a new seekPos is drawn
    /// and, if allowed, the enemy switches lane.
    /// </summary>
    private void DoAttack(int idx) {
        var player = gameplay.Player();
        if (!player) return;
        if (!projectile) return;

        var bullet = Instantiate(projectile);
        var bulletPos = new Vector3();
        if (projectilePos.Length > idx)
            bulletPos = projectilePos[idx].position;

        var targetY = player.GetComponent<BasicMovement>().NextLaneY();
        // Aims at the player's destination lane, so a player mid lane change is targeted where it
        // will end up, offset down by twice its collider height.
        var targetPos = new Vector3(player.transform.position.x,
            targetY - player.GetComponent<BoxCollider2D>().size.y * 2, 0);

        if (bullet.GetComponent<ExplodableParabolicProjectile>())
            bullet.GetComponent<ExplodableParabolicProjectile>().Setup(gameplay, bulletPos, targetPos);
        else if (bullet.GetComponent<ExplodableStillProjectile>())
            bullet.GetComponent<ExplodableStillProjectile>().Setup(gameplay, bulletPos, new Vector3());
        else if (bullet.GetComponent<LinearProjectile>())
            bullet.GetComponent<LinearProjectile>().Setup(gameplay, bulletPos,
                new Vector3(player.transform.position.x, player.transform.position.y, 0));
        else if (bullet.GetComponent<ParabolicProjectile>())
            bullet.GetComponent<ParabolicProjectile>().Setup(gameplay, bulletPos, targetPos);
        else if (bullet.GetComponent<ShotProjectile>()) {
            // Shot projectiles fly left along this enemy's current lane, toward a point six
            // collider widths beyond its left edge.
            var movement = GetComponent<BasicMovement>();
            var rect = GetAbsoluteCollisionRect(GetComponent<BoxCollider2D>());
            bullet.GetComponent<ShotProjectile>().Setup(gameplay, bulletPos,
                new Vector3(rect.xMin - rect.width * 6, movement.LaneTransformY(movement.CurrentLane()), 0));
        } 

        if (shootSound)
            audioSource.PlayOneShot(shootSound);

        canAttack = false;
        SetSeekPos();

        if (canChangeLane)
            ChangeLane();
    }

    public bool IsInvincibleToObstacles() {
        return isInvincibleToObstacles;
    }

    public void ActivateInvincibilityTrigger() {
        isInvincibleToObstacles = true;
    }
    
    public void DeactivateInvincibilityTrigger() {
        isInvincibleToObstacles = false;
    }

    /// <summary>
    /// Update only sets the attack trigger; the projectile is spawned when these are called, 0 and
    /// 1 picking the spawn point.
    /// </summary>
    public void OnAttackTrigger() {
        DoAttack(0);
    }
    
    public void OnAttackTrigger2() {
        DoAttack(1);
    }

    /// <summary>
    /// True once more than hitCooldown seconds have passed since the last ResetHitCooldown.
    /// </summary>
    private bool HitReady() {
        return Time.timeSinceLevelLoad - hitTick > hitCooldown;
    }

    private void ResetHitCooldown() {
        hitTick = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// While a lane-changing player stays in contact, the enter handling repeats at most every
    /// hitCooldown seconds so damage keeps applying; cars skip this. A car overlapping another
    /// enemy switches lane whenever its reaction delay has elapsed.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other) {
        if (other.CompareTag("Player") && other.GetComponent<BasicMovement>().IsMoving() && !isCar && HitReady()) {
            OnTriggerEnter2D(other);
            ResetHitCooldown();
        } else if (other.CompareTag("Enemy") && isCar && canChangeLane && ReactionReady()) {
            ChangeLane();
        }
    }

    /// <summary>
    /// Callers pass 1 for a move toward a lower lane index (up trigger) and -1 toward a higher one
    /// (down trigger); any other value, such as 0 or a two-lane jump, plays nothing.
    /// </summary>
    private void SetBounceAnimation(int direction) {
        if (direction == -1)
            animator.SetTrigger(downId);
        else if (direction == 1)
            animator.SetTrigger(upId);
    }

    /// <summary>
    /// Handles a new contact by the other collider's tag, then, whatever the tag, checks whether
    /// health has run out and tears the enemy down.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("Enemy")) {
            if (isCar) {
                // A car caught mid lane change reverses to the lane it came from.
                if (canChangeLane && move.IsMoving()) {
                    SetBounceAnimation(move.BounceBack());
                } else {
                    if (other.GetComponent<BasicEnemyAI>().isFat) {
                        if (isFat) {
                            // Two fat enemies: fully on screen, this one shifts its target a
                            // quarter of its sprite width away from the other; off screen it is
                            // snapped to a random lane, possibly its current one. Both branches
                            // return before SetSeekPos and the death check.
                            if (move.IsInScreen()) {
                                float dir = other.transform.position.x > transform.position.x ? -1.0f : 1.0f;
                                seekPos = transform.position.x + dir *
                                          (GetComponent<SpriteRenderer>().bounds.size.x * 0.25f);
                                return;
                            } else {
                                move.SetToLane((BasicMovement.Lane) UnityEngine.Random.Range(0,
                                    (int) BasicMovement.MaxLane() + 1));
                                return;
                            }
                        } else {
                            // Negated because BounceToAnotherLane returns +1 for a move to a
                            // higher lane index, which SetBounceAnimation expects as -1.
                            if (canChangeLane)
                                SetBounceAnimation(-move.BounceToAnotherLane());
                        }
                    }
                }
            }

            SetSeekPos();
        } else if (other.CompareTag("Obstacle")) {
            // Fat enemies only play a sound on obstacles; others die at once on a solid obstacle
            // if they are a car or the obstacle spans two lanes, unless the invincibility flag is
            // set.
            if (isFat) {
                audioSource.PlayOneShot(collisionSound);
            } else {
                var ob = other.GetComponent<Obstacle>();
                if (ob.type == Obstacle.Type.Solid && (isCar || ob.doubleLaned) && !isInvincibleToObstacles) {
                    lives.Kill();
                }
            }
        } else if (other.CompareTag("Bullet") || other.CompareTag("Projectile")) {
            // A hit inside the cooldown is ignored entirely; only Physical damage lowers health.
            if (HitReady()) {
                if (other.CompareTag("Bullet")) {
                    if (hitSound)
                        audioSource.PlayOneShot(hitSound);
                    // A bullet striking a car also calls the player's BlockSplash.
                    if (isCar)
                        gameplay.Player().GetComponent<PlayerController>().BlockSplash();
                }

                ResetHitCooldown();
                var db = other.GetComponent<DamageBringer>();
                if (db.damage == DamageBringer.Type.Physical)
                    lives.ApplyDamage(db.amount);
            }
        } else if (other.CompareTag("Player")) {
            // A player who is changing lanes damages this enemy by the player's collision damage;
            // a still player is instead knocked to another lane by a fat enemy, playing bounceUp
            // when its lane index dropped.
            if (other.GetComponent<BasicMovement>().IsMoving()) {
                lives.ApplyDamage(other.GetComponent<PlayerController>().GetCollisionDamage());
                ResetHitCooldown();
            } else {
                if (isFat) {
                    if (other.GetComponent<BasicMovement>().BounceToAnotherLane() < 0)
                        other.GetComponent<Animator>().SetTrigger(bounceUpId);
                    else
                        other.GetComponent<Animator>().SetTrigger(bounceDownId);
                }
            }

            // This enemy then reverses its own lane change if one is under way, otherwise picks a
            // new target x.
            if (move.IsMoving()) {
                SetBounceAnimation(move.BounceBack());
            } else {
                SetSeekPos();
            }
        }

        // The collider is disabled so no further contacts arrive, and only this component is
        // destroyed, leaving the GameObject and its Animator in place while the die trigger plays.
        if (lives.IsDead()) {
            animator.ResetTrigger(attackId);
            ParabolicProjectile.DropEverySticked(transform);
            animator.SetTrigger(destroyId);

            GetComponent<BoxCollider2D>().enabled = false;

            gameplay.ApplyBonus(GetComponent<BonusContainer>(), transform.position);
            audioSource.PlayOneShot(dieSound);
            gameplay.DecreasEnemiesCount();
            gameplay.LegrethaSpeech();

            Destroy(this);
        }
    }

    /// <summary>
    /// Draws seekPos uniformly between -left·width and right·width around x = 0. For a 20-unit
    /// screen: Chaotic -5 to 7.5, Miner and Evasion -3 to 8, SpearThrower 0 to 8, Blocker -6 to -3,
    /// so blockers stay left of centre.
    /// </summary>
    private void SetSeekPos() {
        switch (ai) {
            case AiType.Chaotic:
                seekPos = move.GetRandomScreenX(0.25f, 0.375f);
                break;
            case AiType.Miner:
            case AiType.Evasion:
                seekPos = move.GetRandomScreenX(0.15f, 0.4f);
                break;
            case AiType.SpearThrower:
                seekPos = move.GetRandomScreenX(0.0f, 0.4f);
                break;
            case AiType.Blocker:
                seekPos = move.GetRandomScreenX(0.3f, -0.15f);
                break;
        }
    }

    /// <summary>
    /// Must be called before Start: stores the controller, sets up BasicMovement with it, caches
    /// sibling components and hashes the animator trigger names once.
    /// </summary>
    public void Setup(GameplayController gp) {
        gameplay = gp;
        GetComponent<BasicMovement>().Setup(gp);
        lives = GetComponent<LivesContainer>();
        move = GetComponent<BasicMovement>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        
        attackId = Animator.StringToHash("attack");
        destroyId = Animator.StringToHash("die");
        upId = Animator.StringToHash("up");
        downId = Animator.StringToHash("down");
        bounceUpId = Animator.StringToHash("bounceUp");
        bounceDownId = Animator.StringToHash("bounceDown");
        ollieId = Animator.StringToHash("ollie");
    }

    // Start is called before the first frame update
    private void Start() {
        if (!gameplay) Debug.LogError(gameObject.name + " must call Setup first!");

        isInvincibleToObstacles = false;
        isFirstAttack = true;
        canAttack = false;
        // Hits are ignored for the first hitCooldown seconds after spawn; the first reaction waits
        // a random delay in [0, aiReactionDelay], drawn per enemy so reactions differ between
        // enemies.
        lastReactionTick = hitTick = Time.timeSinceLevelLoad;
        reactionCoolDown = UnityEngine.Random.Range(0.0f, aiReactionDelay);
        SetSeekPos();
    }

    /// <summary>
    /// Builds a Rect whose x is the collider's left edge in world space and whose y is its top edge
    /// (centre plus half height); callers here read only its x extent and width.
    /// </summary>
    private Rect GetAbsoluteCollisionRect(BoxCollider2D collider) {
        var position = collider.gameObject.transform.position;
        return new Rect(
            position.x + collider.offset.x - collider.size.x / 2, 
            position.y + collider.offset.y + collider.size.y / 2,
            collider.size.x, 
            collider.size.y
        );
    }

    /// <summary>
    /// Does nothing while bouncing. From lane 0 it always moves to lane 1, from the last lane
    /// always to the one before, and in between to either neighbour with equal chance; a higher
    /// index plays the down trigger, a lower one up.
    /// </summary>
    private void ChangeLane() {
        if (move.IsBouncing()) return;
        
        if (UnityEngine.Random.Range(0, 2) == 1 && move.CurrentLane() != BasicMovement.MaxLane()) {
            move.GoToLane(move.CurrentLane() + 1);
            animator.SetTrigger(downId);
        } else if (move.CurrentLane() != 0) {
            move.GoToLane(move.CurrentLane() - 1);
            animator.SetTrigger(upId);
        } else {
            move.GoToLane(move.CurrentLane() + 1);
            animator.SetTrigger(downId);
        }
    }

    /// <summary>
    /// Becomes true once the current random reaction delay has elapsed; Update restarts the delay
    /// at the end of the frame it is seen true.
    /// </summary>
    private bool ReactionReady() {
        return Time.timeSinceLevelLoad - lastReactionTick > reactionCoolDown;
    }

    /// <summary>
    /// An obstacle counts as ahead when its left edge lies right of this collider's right edge and
    /// it occupies the current lane; a double-laned one also matches any enemy in lane Two. obsRect
    /// is an empty Rect when there is no match.
    /// </summary>
    private bool IsObstacleAhead(Rect colRect, GameObject ob, out Rect obsRect) {
        var obs = ob.GetComponent<Obstacle>();
        var res = colRect.xMax < GetAbsoluteCollisionRect(ob.GetComponent<BoxCollider2D>()).xMin &&
                  (
                      (!obs.doubleLaned && obs.GetLane() == move.CurrentLane())
                      || (obs.doubleLaned && (obs.GetLane() == move.CurrentLane() ||
                                              BasicMovement.Lane.Two == move.CurrentLane()))
                  );
        if (res) {
            obsRect = GetAbsoluteCollisionRect(ob.GetComponent<BoxCollider2D>());
            return res;
        }

        obsRect = new Rect();
        return res;
    }

    private void Update() {
        var player = gameplay.Player();
        // With no player the enemy stops seeking and drifts along +x, its speed growing each frame
        // by speed·bSpeed·dt·5.
        if (!player) {
            var bSpeed = gameplay.GetBrackingSpeed();
            movementSpeed += movementSpeed * bSpeed * Time.deltaTime * 5;
            transform.position += new Vector3(movementSpeed * Time.deltaTime, 0, 0);
            return;
        }

        var collider = GetAbsoluteCollisionRect(GetComponent<BoxCollider2D>());
        var pCollider = GetAbsoluteCollisionRect(player.GetComponent<BoxCollider2D>());

        // Compares with the player's destination lane, so a player still changing lanes already
        // counts as in that lane.
        var sameLane = move.CurrentLane() == player.GetComponent<BasicMovement>().NextLane();
        var needToMove = true;

        var currentState = animator.GetCurrentAnimatorStateInfo(0);
        // The first frame the enemy's centre is on screen outside the attack state arms the timer;
        // the trigger is set after secondsBeforeFirstAttack, and after each shot after
        // secondsBetweenAttacks.
        if (!currentState.IsName("attack") && move.IsCenterInScreen()) {
            if (!canAttack) {
                canAttack = true;
                attackTick = Time.timeSinceLevelLoad;
            } else {
                if ((isFirstAttack && Time.timeSinceLevelLoad - attackTick > secondsBeforeFirstAttack) ||
                    (!isFirstAttack && Time.timeSinceLevelLoad - attackTick > secondsBetweenAttacks)) {
                    // Miners fire only with the player in their lane and fully to their left;
                    // spear throwers when their left edge is right of x = -0.75 and the player is
                    // to their left; Chaotic and Blocker whenever due; Evasion never.
                    if (projectile)
                        if (((ai == AiType.Miner || ai == AiType.SpearThrower) && ((ai == AiType.Miner && sameLane ||
                                                                                    (ai == AiType.SpearThrower &&
                                                                                     collider.xMin > -0.75f)) &&
                                                                                   pCollider.xMax < collider.xMin))
                            || (ai == AiType.Chaotic || ai == AiType.Blocker)) {
                            isFirstAttack = false;
                            animator.SetTrigger(attackId);
                        }
                }
            }
        }

        // Non-car enemies ollie over a double-laned obstacle less than four collider widths ahead;
        // a single-lane obstacle in range just ends the scan, so only the first obstacle found in
        // range counts.
        if (!isCar) {
            var obstacles = gameplay.Obstacles();
            foreach (var obs in obstacles) {
                Rect obstacleRect;
                if (IsObstacleAhead(collider, obs, out obstacleRect) && obstacleRect.xMin - collider.xMax < collider.width * 4) {
                    if (!obs.GetComponent<Obstacle>().doubleLaned) break;
                    {
                        var state = animator.GetCurrentAnimatorStateInfo(0);
                        if (state.IsName("ollie")) break;
                    }

                    animator.SetTrigger(ollieId);
                    break;
                }
            }
        }

        // Dodging applies to every type except Chaotic; cars also count any obstacle ahead in
        // their lane, at any distance.
        if (canChangeLane)
            if (ai == AiType.Evasion || ai == AiType.Miner || ai == AiType.SpearThrower || ai == AiType.Blocker) {
                var foundObstacle = false;
                if (isCar) {
                    var obstacles = gameplay.Obstacles();
                    foreach (var obs in obstacles) {
                        if (foundObstacle) break;
                        Rect obstacleRect;
                        foundObstacle = IsObstacleAhead(collider, obs, out obstacleRect);
                    }
                }

                {
                    // The player aims at this enemy when in the same lane and to its right. If a
                    // lane change is already under way, horizontal seeking is paused for this
                    // frame instead.
                    var playerAiming = sameLane && collider.xMax < pCollider.xMin;
                    if ((playerAiming || foundObstacle) && ReactionReady()) {
                        if (!move.IsMoving()) {
                            ChangeLane();
                        } else {
                            needToMove = false;
                        }
                    }
                }
            }

        if (needToMove && !move.IsMoving()) {
            {
                var difference = seekPos - transform.position.x;
                var distance = movementSpeed * Time.deltaTime;
                // Steps of movementSpeed·dt toward seekPos; e.g. speed 0.025 at dt 0.02 gives
                // steps of 0.0005 and stops within 0.002 of the target.
                if (Mathf.Abs(difference) > distance * distanceTollerance)
                    transform.position += new Vector3(Mathf.Sign(difference) * distance, 0.0f, 0.0f);
            }
        }

        // Restarts the reaction delay with a new random length in [0, aiReactionDelay], so the
        // checks above see it ready for just this frame.
        if (ReactionReady()) {
            lastReactionTick = Time.timeSinceLevelLoad;
            reactionCoolDown = UnityEngine.Random.Range(0.0f, aiReactionDelay);
        }
    }
}
