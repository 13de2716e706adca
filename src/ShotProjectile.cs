/*
 * Lays a row of splash objects leftward from the target, adding one each intervalTick, and
 * destroys itself after amount splashes. Setup spawns the first splash at the target and measures
 * its width, which sets the spacing.
 */
using UnityEngine;

public class ShotProjectile : MonoBehaviour
{
    private GameplayController gameplay;

    public GameObject splash;

    public uint amount;
    public float intervalTick;

    private uint count;
    private float width;
    private float lastTick;
    private Vector3 prevPos;

    public void Setup(GameplayController gp, Vector3 originPos, Vector3 targetPos)
    {
        gameplay = gp;
        count = 0;
        prevPos = new Vector3();
        CreateSplash(targetPos);
        width = splash.GetComponent<SpriteRenderer>().bounds.size.x;
    }

    private void CreateSplash(Vector3 pos)
    {
        Instantiate(splash, pos, Quaternion.identity);
        prevPos = pos;
        lastTick = Time.timeSinceLevelLoad;
        count++;
    }

    void Update()
    {
        float sinceAction = Time.timeSinceLevelLoad - lastTick;

        if (sinceAction > intervalTick)
        {
            // count includes the first splash, so amount 3 gives the target splash plus two more
            // to its left, each one splash width apart.
            if (count == amount)
            {
                Destroy(gameObject);
                return;
            }
            CreateSplash(prevPos - new Vector3(width, 0, 0));
        }
    }

    private void Start()
    {
        if (!gameplay)
        {
            Debug.LogError(gameObject.name + " must call Setup first!");
        }
    }
}
