/*
 * Fills a three-column high-score table from a dreamloLeaderBoard. Start requests the scores, and
 * Update calls UpdateTable every frame until the list is non-empty, so the rows are built once.
 * The row whose name matches the stored name is shown in red and scrolled into view. If that name
 * is not among the rows shown, an unranked row with the local best score is added.
 */
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour {
	public GameObject itemTemplate;
	public Transform tableRanks;
	public Transform tableNames;
	public Transform tableScore;
	public RectTransform tableContent;
	public ScrollRect scrollRect;
	public int maxToDisplay;

	private dreamloLeaderBoard dl;
	private bool loaded;

	/// <summary>
	/// Sets the content's y to the distance between content and target in the scroll rect's local
	/// space, lining the target up with the view; canvases are updated first so positions are
	/// current.
	/// </summary>
	void SnapTo(RectTransform target) {
		Canvas.ForceUpdateCanvases();
        tableContent.anchoredPosition = new Vector2(
            tableContent.anchoredPosition.x,
            scrollRect.transform.InverseTransformPoint(tableContent.position).y
            - scrollRect.transform.InverseTransformPoint(target.position).y);
    }

	void AddItem(int number, string name, int score, bool isPlayer) {
		var rank = Instantiate(itemTemplate, tableRanks);
		var n = Instantiate(itemTemplate, tableNames);
		var s = Instantiate(itemTemplate, tableScore);

		// Number 0 marks the appended player row and shows no rank.
		rank.GetComponent<Text>().text = number == 0 ? "" : number.ToString() + ".";
		n.GetComponent<Text>().text = name;
		s.GetComponent<Text>().text = score.ToString();

	    if (isPlayer) {
		    rank.GetComponent<Text>().color = Color.red;
		    n.GetComponent<Text>().color = Color.red;
		    s.GetComponent<Text>().color = Color.red;
		    SnapTo(n.GetComponent<RectTransform>());
	    }
	}
	
	bool UpdateTable() {
		var list = dl.ToListHighToLow();
		if (list.Count == 0)
			return false;
		
		var playerAdded = false;
		var playerName = PlayerPrefs.GetString("Name", "Player");

		int ix = 0;
		foreach (var item in list) {
			ix++;
			bool isPlayer = false;
			// Only the first entry with a matching name is highlighted; later entries with the
			// same name stay plain.
			if (!playerAdded && playerName == item.playerName) {
				playerAdded = true;
				isPlayer = true;
			}
			AddItem(ix, item.playerName, item.score, isPlayer);
			// Stops after maxToDisplay rows; because ix is already 1 when checked, a value of 0 or
			// less still shows one row.
			if (ix >= maxToDisplay)
				break;
		}
		if (!playerAdded) {
			AddItem(0, playerName, PlayerPrefs.GetInt("BestScore", 0), true);
		}

		Canvas.ForceUpdateCanvases();
		return true;
	}
	
	void Update() {
		if (loaded) return;
		loaded = UpdateTable();
	}

	// Use this for initialization
	void Start () {
		dl = dreamloLeaderBoard.GetSceneDreamloLeaderboard();
		loaded = false;
		dl.GetScores();
	}
}
