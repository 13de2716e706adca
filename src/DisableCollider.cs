/*
 * Turns off this object's 2D circle or box collider on request, leaving the component in place.
 */
using UnityEngine;

public class DisableCollider : MonoBehaviour
{
    public void DisableCircleCollider()
    {
        transform.gameObject.GetComponent<CircleCollider2D>().enabled = false;
    }

    public void DisableBoxCollider()
    {
        transform.gameObject.GetComponent<BoxCollider2D>().enabled = false;
    }
}
