/*
 * Scrolls an object left at the road speed times speedMultiplier once isMoving is set, and
 * destroys it after it passes the left screen edge. Setup must supply the gameplay reference
 * before Start.
 */
using UnityEngine;

public class ObjectMove : MonoBehaviour
{
    private GameplayController gameplay;

    public float speedMultiplier = 1f;

    public bool isMoving = false;

    public void StartMoving()
    {
        isMoving = true;
    }

    public void Setup(GameplayController gp)
    {
        gameplay = gp;
    }

    void Start()
    {
        if (!gameplay)
        {
            Debug.LogError(gameObject.name + " must call Setup first!");
        }
    }

    void Update()
    {
        if (!isMoving)
        {
            return;
        }

        transform.position -= new Vector3(gameplay.GetCurrentRoadSpeed() * speedMultiplier * Time.deltaTime, 0f, 0f);

        Bounds sprite;
        // An object without its own SpriteRenderer uses its first child's sprite bounds for the
        // off-screen width check.
        if (!GetComponent<SpriteRenderer>() && transform.childCount > 0 && transform.GetChild(0).GetComponent<SpriteRenderer>())
        {
            sprite = transform.GetChild(0).GetComponent<SpriteRenderer>().bounds;
        }
        else
        {
            sprite = GetComponent<SpriteRenderer>().bounds;
        }

        if (transform.position.x + sprite.size.x < -gameplay.GetScreenWidth() / 2f)
        {
            Destroy(gameObject);
        }
    }
}
