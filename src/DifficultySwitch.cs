/*
 * Drives a vertical UI lever that picks a difficulty and stores it in PlayerPrefs under
 * "Difficulty". Each click moves to the next state and turns back at either end. SetState saves
 * the choice at once, and Update then slides the handle toward that state's positionY. When the
 * handle arrives, Update swaps the sprite and turns the new label red.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultySwitch : MonoBehaviour {
	[System.Serializable]
	public struct difficultyState {
		public string name;
		public float positionY;
		public Sprite image;
		public Text label;
	}
	public difficultyState[] switchHandleStates;

	public int	initialStateIndex;
	public float switchingSpeed;
	public float tolerance;
	public GameObject switchHandle;
	public GameObject gearBox;

	private int currentState;
	private int nextState;
	/// <summary>
	/// Step direction for clicks, +1 or -1, reversed at either end of switchHandleStates.
	/// </summary>
	private int dir;

	// Use this for initialization
	void Start () {
		currentState = initialStateIndex;
		nextState = initialStateIndex;
		dir = 1;
		// Current and next both start at initialStateIndex, so a saved value equal to it is
		// skipped by SetState and the handle stays where the scene put it.
		SetState(PlayerPrefs.GetInt("Difficulty", initialStateIndex));
		switchHandle.GetComponent<Button>().onClick.AddListener(OnClick);
	}

	void SetState(int state) {
		if (state == currentState)
			return;
		
		PlayerPrefs.SetInt("Difficulty", state);
		PlayerPrefs.Save();

		// The old label turns white at once; the new one turns red only when the handle arrives in
		// Update.
		switchHandleStates[currentState].label.color = Color.white;
		nextState = state;
	}

	void Update() {
		if (nextState == currentState)
			return;
		
		var rectTransform = switchHandle.GetComponent<RectTransform>();
		float target = switchHandleStates[nextState].positionY;
		float current = rectTransform.anchoredPosition.y;

		// Within tolerance the handle snaps exactly onto the target and the state is committed.
		if (Mathf.Abs(target - current) < tolerance) {
			currentState = nextState;
			switchHandle.GetComponent<Image>().sprite = switchHandleStates[nextState].image;
			switchHandleStates[nextState].label.color = Color.red;
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, target);
		}
		else {
			rectTransform.anchoredPosition += new Vector2(0, Mathf.Sign(target - current) * switchingSpeed * Time.deltaTime);
		}
	}

	void OnClick() {
		// With three states, at index 2 going +1, index 3 is out of range, so it goes to 1 and dir
		// becomes -1.
		int index = currentState + dir;
		if (index > switchHandleStates.Length - 1) {
			index = currentState - 1;
			dir = -1;
		}
		else if (index < 0) {
			index = currentState + 1;
			dir = 1;
		}
		SetState(index);
	}
}
