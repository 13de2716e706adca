/*
 * Shows and edits the player's name, stored in PlayerPrefs "Name". On first run a generated name
 * fills the label and the rename dialog opens. The rename button toggles the dialog, and OK saves
 * the input and refreshes the label.
 */
using UnityEngine;
using UnityEngine.UI;
using Lexic;

public class PlayerRename : MonoBehaviour {
	public Button buttonRename;
	public Text labelName;
	public GameObject modalWindow;
	public InputField modalInput;
	public Button modalOk;

	// Use this for initialization
	void Start () {
		buttonRename.onClick.AddListener(RenameClick);
		modalOk.onClick.AddListener(ModalOkClick);
		if (!PlayerPrefs.HasKey("Name")) {
			labelName.text = GetComponent<NameGenerator>().GetNextRandomName();
			RenameClick();
		}
		else {
			labelName.text = PlayerPrefs.GetString("Name", "Player");
		}
	}
	
	void RenameClick() {
		modalInput.text = labelName.text;
		// This toggles the dialog, so a second click closes it without saving.
		modalWindow.SetActive(!modalWindow.activeSelf);
	}
	
	void ModalOkClick() {
		modalWindow.SetActive(false);
		PlayerPrefs.SetString("Name", modalInput.text);
        PlayerPrefs.Save();
		labelName.text = PlayerPrefs.GetString("Name");
	}
}
