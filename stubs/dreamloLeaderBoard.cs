// Replaces the dreamlo online leaderboard client: the rows live in memory for the run, in place
// of the server.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dreamloLeaderBoard : MonoBehaviour
{
    public struct Score
    {
        public string playerName;
        public int score;
    }

    private static readonly Dictionary<string, int> store = new Dictionary<string, int>();
    private List<Score> scores = new List<Score>();

    public static dreamloLeaderBoard GetSceneDreamloLeaderboard()
    {
        return FindObjectOfType<dreamloLeaderBoard>();
    }

    /// <summary>
    /// One row per name; the higher score is kept.
    /// </summary>
    public void AddScore(string playerName, int totalScore)
    {
        if (!store.TryGetValue(playerName, out var old) || old < totalScore)
            store[playerName] = totalScore;
    }

    public void GetScores()
    {
        scores = store.Select(row => new Score { playerName = row.Key, score = row.Value }).ToList();
    }

    public List<Score> ToListHighToLow()
    {
        return scores.OrderByDescending(row => row.score).ToList();
    }
}
