// Test helper: starts the game through the host in a clean engine and runs its commands.
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    /// <summary>
    /// A fresh run: no saved values, a fixed seed, the scene loaded in a first frame.
    /// </summary>
    public static void Start(string scene, int seed = 1)
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Random.InitState(seed);
        Host.Start(scene);
    }

    /// <summary>
    /// Starts a gameplay level the way the menu or the map sets it; a quiet level spawns nothing.
    /// </summary>
    public static GameplayController Level(int levelID, GameplayController.GameMode mode = GameplayController.GameMode.Arcade, bool immortal = false, bool quiet = false)
    {
        GameplayController.mode = mode;
        GameplayController.levelID = levelID;
        typeof(GameplayController).GetField("playerImmortal", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, immortal);
        Start("Gameplay");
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

    public static T Find<T>(string name) where T : Component
    {
        foreach (T component in Object.FindObjectsOfType(typeof(T)))
            if (component.name == name)
                return component;
        return null;
    }
}
