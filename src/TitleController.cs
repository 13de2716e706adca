/*
 * After three seconds, calls Initiate.Fade to the Menu scene on every frame.
 */
using UnityEngine;

public class TitleController : MonoBehaviour
{
    void Update()
    {
        if (Time.timeSinceLevelLoad > 3.0f)
        {
            Initiate.Fade("Menu", Color.black, 4.0f);
        }
    }
}
