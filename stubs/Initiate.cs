// Replaces the Initiate scene-fade package: covers the screen with a colour, then loads the scene.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Initiate
{
    private static bool fading;

    /// <summary>
    /// Covers the screen with the colour over 1/speed seconds, then loads the scene. A call while
    /// a fade runs is ignored.
    /// </summary>
    public static void Fade(string scene, Color color, float speed)
    {
        if (fading)
            return;
        fading = true;
        var fader = new GameObject("Fader").AddComponent<Fader>();
        fader.scene = scene;
        fader.speed = speed;
        fader.image = fader.gameObject.AddComponent<Image>();
        fader.image.color = new Color(color.r, color.g, color.b, 0f);
    }

    private class Fader : MonoBehaviour
    {
        public string scene;
        public float speed;
        public Image image;

        private void Update()
        {
            var color = image.color;
            if (color.a >= 1f)
                return;
            color.a += speed * Time.deltaTime;
            image.color = color;
            if (color.a >= 1f)
                SceneManager.LoadScene(scene);
        }

        private void OnDestroy()
        {
            fading = false;
        }
    }
}
