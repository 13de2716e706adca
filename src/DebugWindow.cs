using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the labels that GameplayController sets each frame and draws them in OnGUI.
/// </summary>
public class DebugWindow : MonoBehaviour
{
    private List<string> labels = new List<string>();

    public void ClearLabels()
    {
        labels.Clear();
    }

    public void AddLabel(string text)
    {
        labels.Add(text);
    }

    void OnGUI()
    {
        foreach (var label in labels)
        {
            GUILayout.Label(label);
        }
    }
}
