// Test helper: starts the game through the host in a clean engine and runs its commands.
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    /// <summary>
    /// A fresh run: no saved values, a fixed seed, the scene loaded in a first frame. An immortal
    /// player is the gameplay's own debug switch.
    /// </summary>
    public static void Start(string scene, int seed = 1, bool immortal = false)
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Random.InitState(seed);
        typeof(GameplayController).GetField("playerImmortal", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, immortal);
        Host.Start(scene);
    }

    /// <summary>
    /// Starts a gameplay level the way the menu or the map sets it; a quiet level spawns nothing.
    /// </summary>
    public static GameplayController Level(int levelID, GameplayController.GameMode mode = GameplayController.GameMode.Arcade, bool immortal = false, bool quiet = false)
    {
        GameplayController.mode = mode;
        GameplayController.levelID = levelID;
        Start("Gameplay", 1, immortal);
        var game = Object.FindObjectOfType<GameplayController>();
        var states = game.levels[levelID].difficultyStates;
        for (int i = 0; quiet && i < states.Length; i++)
            states[i] = new LevelDescriptor.DifficultyState { name = states[i].name, message = states[i].message, durationDistance = states[i].durationDistance };
        Do("wait 0.1");
        return game;
    }

    /// <summary>
    /// Runs the host's commands and returns what they printed.
    /// </summary>
    public static string Do(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var command in commands)
            Host.Run(command, output);
        return output.ToString();
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static string Text(string name) => Find<UnityEngine.UI.Text>(name).text;

    public static T Find<T>(string name) where T : Component
    {
        foreach (T component in Object.FindObjectsOfType(typeof(T)))
            if (component.name == name)
                return component;
        return null;
    }

    /// <summary>
    /// Puts a copy of a prefab at a place, joined to the gameplay the way its spawner joins it.
    /// </summary>
    public static GameObject Put(GameObject prefab, Vector3 position, GameplayController game)
    {
        var copy = Object.Instantiate(prefab, position, Quaternion.identity);
        copy.GetComponent<ObjectMove>()?.Setup(game);
        copy.GetComponent<BasicEnemyAI>()?.Setup(game);
        return copy;
    }

    /// <summary>
    /// Ends the run the way a crash does, once the start's immortality is over, and waits for
    /// the game over screen.
    /// </summary>
    public static void Crash(GameplayController game)
    {
        Do("wait 3");
        game.Player().GetComponent<LivesContainer>().Kill();
        Do("wait 5");
    }
}
