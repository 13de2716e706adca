/*
 * Plays bornSound, if set, when it starts; DestroyEvent removes the whole object.
 */
using UnityEngine;

public class ObjectDestroy : MonoBehaviour
{
    public AudioClip bornSound;

    private void Start()
    {
        if (bornSound)
        {
            GetComponent<AudioSource>().PlayOneShot(bornSound);
        }
    }

    public void DestroyEvent()
    {
        Destroy(gameObject);
    }
}
