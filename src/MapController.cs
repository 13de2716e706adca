/*
 * Drives the story map screen. On Start it finds the first story entry whose level is not marked
 * done in PlayerPrefs ("Level" plus its id, non-zero meaning done) and shows that entry's dialog
 * one line per Next click. When the lines run out, the play and upgrade buttons appear, or only
 * the restart panel for an entry whose nextLevelID is -1. Play and restart set
 * GameplayController's static mode and level before fading to the gameplay scene, while the
 * entry's arrow blinks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;


public class MapController : MonoBehaviour {
    [Serializable]
    public struct DialogState {
        public bool isRight;
        public Sprite speaker;
        public string text;
        public Sprite accompanyImage;
    }

    [Serializable]
    public struct StoryState {
        public string name;
        public int nextLevelID;
        public GameObject nextLevelArrow;
        public DialogState[] dialog;
    }

    public StoryState[] story;

    public Button buttonBack;
    public Text totalGears;
    public Text dialogText;
    public Image firstSpeaker;
    public Image secondSpeaker;
    public Button buttonPlay;
    public Button buttonRestart;
    public Button buttonUpgrade;
    public Button buttonNext;

    public GameObject windowDialog;
    public GameObject buttons;
    public GameObject restart;
    public Sprite emptySpeaker;
    public GameObject comicImage;

    /// <summary>
    /// When true, the map starts at the first entry and Next runs straight on through each entry's
    /// dialog.
    /// </summary>
    private static bool debugFullStory = false;

    private int currentDialog;
    private int currentDialogState;
    private float prevArrowBlinkTime;
    private bool arrowActive;

    private void PlayClick() {
        GameplayController.mode = GameplayController.GameMode.Story;
        GameplayController.levelID = story[currentDialog].nextLevelID;
        Initiate.Fade("Gameplay", Color.black, 4.0f);
    }

    /// <summary>
    /// Clears the done flag of every entry's level and of level 0, then starts over from level 0.
    /// </summary>
    private void RestartClick() {
        for (var i = 0; i < story.Length; ++i)
            PlayerPrefs.SetInt("Level" + story[i].nextLevelID, 0);
        PlayerPrefs.SetInt("Level0", 0);
        PlayerPrefs.Save();

        GameplayController.mode = GameplayController.GameMode.Story;
        GameplayController.levelID = 0;
        Initiate.Fade("Gameplay", Color.black, 4.0f);
    }  
    
    private void UpgradeClick() {
        // Loaded additively so the map scene stays loaded underneath.
        SceneManager.LoadScene("Upgrade", LoadSceneMode.Additive);
    }
    
    private void BackClick() {
        Initiate.Fade("Menu", Color.black, 4.0f);
    }

    /// <summary>
    /// Past the last line of the current entry the dialog window closes; in debug mode it instead
    /// moves on to the next entry's first line.
    /// </summary>
    private void NextClick() {
        ++currentDialogState;
        if (currentDialogState == story[currentDialog].dialog.Length) {
            if (story[currentDialog].nextLevelID != -1) {
                if (debugFullStory) {
                    ++currentDialog;
                    currentDialogState = 0;
                    SetDialogState(currentDialogState);
                } else {
                    windowDialog.SetActive(false);
                    buttons.SetActive(true);
                }
            } else {
                windowDialog.SetActive(false);
                buttons.SetActive(false);
                restart.SetActive(true);
            }
        } else {
            SetDialogState(currentDialogState);
        }
    }

    /// <summary>
    /// Only the portrait on the speaking side changes; the other keeps its previous sprite. A
    /// missing speaker shows emptySpeaker, and the comic image is shown only when the line has one.
    /// </summary>
    private void SetDialogState(int state) {
        var curDialog = story[currentDialog].dialog[state];
        if (curDialog.isRight) {
            dialogText.alignment = TextAnchor.MiddleRight;
            secondSpeaker.sprite = curDialog.speaker ? curDialog.speaker : emptySpeaker;
        } else {
            dialogText.alignment = TextAnchor.MiddleLeft;
            firstSpeaker.sprite = curDialog.speaker ? curDialog.speaker : emptySpeaker;
        }
        
        if (curDialog.accompanyImage) {
            comicImage.SetActive(true);
            var imageCont = comicImage.GetComponent<Image>();
            imageCont.sprite = curDialog.accompanyImage;
        } else {
            comicImage.SetActive(false);
        }

        dialogText.text = curDialog.text;
    }

    // Start is called before the first frame update
    private void Start() {
        Cursor.visible = true;
        
        buttonBack.onClick.AddListener(BackClick);
        buttonPlay.onClick.AddListener(PlayClick);
        buttonUpgrade.onClick.AddListener(UpgradeClick);
        buttonNext.onClick.AddListener(NextClick);
        buttonRestart.onClick.AddListener(RestartClick);

        totalGears.text = PlayerPrefs.GetInt("Gears", 0).ToString();
        
        currentDialog = -1;
        // Entries with nextLevelID -1 are skipped; if every level is done, the last entry is used.
        for (var i = 0; i < story.Length; ++i) {
            if (story[i].nextLevelID == -1 || PlayerPrefs.GetInt("Level" + story[i].nextLevelID, 0) != 0) continue;
            currentDialog = i;
            break;
        }

        if (currentDialog == -1) {
            currentDialog = story.Length - 1;
        }

        if (debugFullStory) {
            currentDialog = 0;
        }
        
        currentDialogState = 0;
        SetDialogState(currentDialogState);

        prevArrowBlinkTime = 0.0f;
        arrowActive = false;
    }

    // Update is called once per frame
    private void Update() {
        if (currentDialog != -1) {
            // Toggles the arrow every half second; with no arrow set it returns before flipping
            // the state.
            if (Time.timeSinceLevelLoad - prevArrowBlinkTime > 0.5f) {
                prevArrowBlinkTime = Time.timeSinceLevelLoad;
                var arrow = story[currentDialog].nextLevelArrow;
                if (!arrow) return;
                arrowActive = !arrowActive;
                arrow.SetActive(arrowActive);
            }
        }
    }
}
