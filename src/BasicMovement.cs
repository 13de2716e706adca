/*
 * Moves an object between a fixed set of horizontal lanes taken from the gameplay controller,
 * raised by the wheels' offset so the wheels sit on the lane line. A lane change sets a target and
 * Update slides y toward it at constant speed, snapping once close; meanwhile CurrentLane still
 * reports the lane left and NextLane the target. Bounces are lane changes that block further
 * changes until StopBounce or SetToLane clears the flag. Setup must run before Start or Update.
 */
using System;
using UnityEngine;

public class BasicMovement : MonoBehaviour {
    public enum Lane {
        One,
        Two,
        Three
    }

    public float laneChangeSpeed = 1.0f;
    public float zOffset = 0.0f;
    public Transform wheels;

    private const float laneStickTollerance = 2.0f;

    private GameplayController gameplay;
    private Vector3[] lanes;
    private static Lane maxLane;
    private Lane curLane;
    private Lane prevLane;
    private bool isMoving;
    private bool isBouncing;
    private float moveDist;
    private float wheelsOffset;

    public static Lane MaxLane() {
        // A stored value of 0 means not yet computed, so the first call fills in the last lane
        // index (2 for three lanes).
        if ((int) maxLane == 0) {
            maxLane = (Lane) Enum.GetValues(typeof(Lane)).Length - 1;
        }

        return maxLane;
    }

    public float GetScreenLeftEdge() {
        return -gameplay.GetScreenWidth() / 2;
    }

    public float GetScreenRightEdge() {
        return gameplay.GetScreenWidth() / 2;
    }

    public float GetScreenWidth() {
        return gameplay.GetScreenWidth();
    }

    /// <summary>
    /// Uniform x between -width·leftKoeff and width·rightKoeff around the screen centre; 0 before
    /// Setup.
    /// </summary>
    public float GetRandomScreenX(float leftKoeff = 0.25f, float rightKoeff = 0.375f) {
        if (!gameplay) return 0.0f;
        return UnityEngine.Random.Range(-gameplay.GetScreenWidth() * leftKoeff, gameplay.GetScreenWidth() * rightKoeff);
    }

    public float NextLaneY() {
        return lanes[(int) curLane].y;
    }

    public Lane NextLane() {
        return curLane;
    }

    public float LaneTransformY(Lane l) {
        return lanes[(int) l].y;
    }

    public Lane CurrentLane() {
        return isMoving ? prevLane : curLane;
    }

    public bool IsMoving() {
        return isMoving;
    }

    public Vector3 UpcomingPosition() {
        return new Vector3(transform.position.x, lanes[(int) curLane].y, lanes[(int) curLane].z);
    }

    /// <summary>
    /// Snaps at once to lane l, with zOffset added to z, ending any move or bounce.
    /// </summary>
    public void SetToLane(Lane l) {
        curLane = l;
        isMoving = false;
        isBouncing = false;
        transform.position = new Vector3(
            transform.position.x,
            lanes[(int) l].y,
            lanes[(int) l].z + zOffset);
    }

    public void StopBounce() {
        isBouncing = false;
    }

    public bool IsBouncing() {
        return isBouncing;
    }

    /// <summary>
    /// Picks a random lane other than the current target, retrying until it differs.
    /// </summary>
    public int BounceToAnotherLane() {
        Lane oldLane = curLane;
        Lane newLane = curLane;
        while (newLane == curLane)
            newLane = (Lane) UnityEngine.Random.Range(0, (int) MaxLane() + 1);

        GoToLane(newLane);
        isBouncing = true;

        // Signed lane step: the lane now headed for minus the lane before the move; 0 when
        // bouncing blocked it.
        return (int) curLane - (int) oldLane;
    }

    /// <summary>
    /// Unlike BounceToAnotherLane it may draw the current lane; GoToLane then does nothing and 0 is
    /// returned, though the bounce flag is still set.
    /// </summary>
    public int BounceToRandomLane() {
        Lane oldLane = curLane;
        Lane newLane = (Lane) UnityEngine.Random.Range(0, (int) MaxLane() + 1);

        GoToLane(newLane);
        isBouncing = true;

        return (int) curLane - (int) oldLane;
    }

    /// <summary>
    /// Ignored while bouncing or when l is already the target. moveDist is the whole y gap from the
    /// current position, so a change started mid-move covers that gap at the usual rate.
    /// </summary>
    public void GoToLane(BasicMovement.Lane l) {
        if (isBouncing || l == curLane) return;

        prevLane = curLane;
        curLane = l;
        isMoving = true;
        moveDist = lanes[(int) curLane].y - transform.position.y;
    }

    /// <summary>
    /// Reverses a lane change in progress. Returns 1 when heading back to a lower lane index and -1
    /// for a higher one; 0 when not moving or already bouncing.
    /// </summary>
    public int BounceBack() {
        if (isBouncing || !isMoving) return 0;

        GoToLane(prevLane);
        isBouncing = true;

        return curLane <= prevLane ? 1 : -1;
    }

    /// <summary>
    /// Whole sprite within the horizontal screen bounds centred on x = 0; IsCenterInScreen tests
    /// only the centre.
    /// </summary>
    public bool IsInScreen() {
        var size = GetComponent<SpriteRenderer>().bounds.size;

        return gameplay.GetScreenWidth() / 2 > Mathf.Abs(transform.position.x) + size.x / 2;
    }

    public bool IsCenterInScreen() {
        return gameplay.GetScreenWidth() / 2 > Mathf.Abs(transform.position.x);
    }

    public float WheelsOffset() {
        return wheelsOffset;
    }

    public void Setup(GameplayController gp) {
        gameplay = gp;
        wheelsOffset = Mathf.Abs(transform.position.y - wheels.position.y);

        int cnt = (int) MaxLane() + 1;
        lanes = new Vector3[cnt];
        for (int i = 0; i < cnt; ++i) {
            lanes[i] = gameplay.GetLane(i);
            lanes[i].y += wheelsOffset;
        }
    }

    private void Start() {
        if (!gameplay) Debug.LogError(gameObject.name + " must call Setup first!");
    }

    // Update is called once per frame
    private void Update() {
        if (transform.position.y != lanes[(int) curLane].y && isMoving) {
            var timeSpeed = laneChangeSpeed * Time.deltaTime;
            var moveCoeff = moveDist * timeSpeed;
            transform.position += new Vector3(0, moveCoeff, 0);

            // Each frame moves moveDist·laneChangeSpeed·dt, so a change takes about
            // 1/laneChangeSpeed seconds, and it snaps once under two steps away. E.g. moveDist 2,
            // speed 1, dt 0.02: step 0.04, snap when under 0.08 away.
            isMoving = Mathf.Abs(lanes[(int) curLane].y - transform.position.y) >= Mathf.Abs(moveCoeff) * laneStickTollerance;
            if (!isMoving) {
                SetToLane(curLane);
            }
        }
    }
}
