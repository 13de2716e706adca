/*
 * Reports whether the game runs on mobile; it returns false in every case.
 */
using UnityEngine;
using UnityEngine.UI;

public class Responsive : MonoBehaviour
{
    public static bool IsMobile()
    {
        return false;
    }
}
