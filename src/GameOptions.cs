/*
 * Binds the sound and fullscreen toggles to their settings. Sound is saved in PlayerPrefs "Sound"
 * (default 1, meaning on) and applied by pausing AudioListener. Fullscreen is not saved and
 * follows Screen.fullScreen.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOptions : MonoBehaviour {
	public Toggle toggleSound;
	public Toggle toggleFullscreen;
    // Use this for initialization
    void Start () {
        toggleSound.onValueChanged.AddListener((bool l) => SoundToggle(toggleSound));
        // The listener is added before isOn is set, so a stored value that differs from the scene
        // state fires SoundToggle at startup.
        toggleSound.isOn = PlayerPrefs.GetInt("Sound", 1) == 1;
        AudioListener.pause = !toggleSound.isOn;
		toggleFullscreen.onValueChanged.AddListener((bool l) => FullscreenToggle(toggleFullscreen));
		toggleFullscreen.isOn = Screen.fullScreen;
	}
	
	void SoundToggle(Toggle toggle) {
		PlayerPrefs.SetInt("Sound", toggle.isOn ? 1 : 0);
		PlayerPrefs.Save();
		AudioListener.pause = !toggle.isOn;
	}

	void FullscreenToggle(Toggle toggle) {
		if (toggle.isOn)
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
		else
			Screen.SetResolution(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, false);
	}
}
