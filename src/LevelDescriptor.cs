/*
 * Holds one level's settings, which GameplayController reads: start and maximum scroll speed, the
 * speed change per minute, starting ammo and fuel, and an ordered list of stages. Each stage lasts
 * durationDistance meters, where 0 never ends. A stage sets the enemy cap, batch size, spawn
 * chances, prefab pools, bonus chances and coin row length.
 */
using UnityEngine;

public class LevelDescriptor : MonoBehaviour
{
    [System.Serializable]
    public struct DifficultyState
    {
        public string name;
        public string message;
        public int durationDistance;
        /* Enemies */
        [Header("Enemies")]
        public int maximumEnemiesCount;
        public int spawnAtOnceEnemies;
        [Tooltip("Value from 0 to 100")]
        public int enemyProbability;
        public GameObject[] enemies;
        /* Obstacles */
        [Header("Obstacles")]
        [Tooltip("Value from 0 to 100")]
        public int obstacleProbability;
        public GameObject[] obstacles; 
        /* Bonuses */
        [Header("Bonuses")]
        [Tooltip("Sum of all bonuses probabilities not to exceed 100")]
        public int ammoProbability;
        [Tooltip("Sum of all bonuses probabilities not to exceed 100")]
        public int fuelProbability;
        [Tooltip("Sum of all bonuses probabilities not to exceed 100")]
        public int coinProbability;
        public int minimumCoinsInRow;
        public int maximumCoinsInRow;
    }

    public float startGameSpeed;
    public float maximumGameSpeed;
    public float speedIncrementPerMin;
    public int startAmmo;
    public int startFuelLiters;
    public DifficultyState[] difficultyStates;

}
