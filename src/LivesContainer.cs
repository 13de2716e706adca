/*
 * Holds a life count that Start sets to maxLives. Damage can push it below zero, and it counts as
 * dead at zero or less.
 */
using UnityEngine;

public class LivesContainer : MonoBehaviour
{
    public int maxLives = 3;
    private int lives;

    void Start()
    {
        lives = maxLives;
    }

    public void ApplyDamage(int damage)
    {
        lives -= damage;
    }

    public void Kill()
    {
        lives = 0;
    }

    public int Lives()
    {
        return lives;
    }

    public bool IsDead()
    {
        return lives <= 0;
    }
}
