/*
 * Runs the main menu: story and arcade panels are switched by animator triggers, and the last
 * choice is saved in PlayerPrefs as MenuState so the menu reopens on it. Play buttons set
 * GameplayController's static mode and level and fade to the gameplay or map scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class MenuController : MonoBehaviour {
    public BackgroundController bg;
    public Texture2D cursorImage;
    public Animator animator;

    public Button buttonStoryPlay;
    public Button buttonArcadePlay;

    public Button buttonArcade;
    public Button buttonStory;

    public GameObject arrowTutor;
    
    private void Awake() {
        bg.SetScrollSpeed(0.75f);
        // Speed 100 makes the move to the arcade panel finish almost at once; ArcadeClick and
        // StoryClick set speed back to 1.
        if (PlayerPrefs.GetInt("MenuState", 0) == 1) {
            animator.speed = 100;
            animator.SetTrigger("ToArcade");
        }
    }

    // Start is called before the first frame update
    private void Start() {
        Cursor.SetCursor(cursorImage, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
        
        buttonStoryPlay.onClick.AddListener(PlayStoryClick);
        buttonArcadePlay.onClick.AddListener(PlayArcadeClick);
        
        buttonArcade.onClick.AddListener(ArcadeClick);
        buttonStory.onClick.AddListener(StoryClick);
        
        arrowTutor.SetActive(PlayerPrefs.GetInt("Level0", 0) == 0);
    }

    private void PlayStoryClick() {
        // Until level 0 is marked done the story button starts it directly; afterwards it opens
        // the map.
        if (PlayerPrefs.GetInt("Level0", 0) == 0) {
            GameplayController.mode = GameplayController.GameMode.Story;
            GameplayController.levelID = 0;
            Initiate.Fade("Gameplay", Color.black, 4.0f);
        } else {
            Initiate.Fade("Map", Color.black, 4.0f);
        }
    }

    private void PlayArcadeClick() {
        GameplayController.mode = GameplayController.GameMode.Arcade;
        
        // Difficulty, default 2, maps inversely to level: 0 to 3, 1 to 2, 2 to 1; any other value
        // leaves levelID unchanged.
        switch (PlayerPrefs.GetInt("Difficulty", 2)) {
            case 0:
                GameplayController.levelID = 3;
                break;
            case 1:
                GameplayController.levelID = 2;
                break;
            case 2:
                GameplayController.levelID = 1;
                break;
        }
        
        Initiate.Fade("Gameplay", Color.black, 4.0f);
    }

    private void ArcadeClick() {
        animator.speed = 1;
        animator.SetTrigger("ToArcade");
        
        PlayerPrefs.SetInt("MenuState", 1);
        PlayerPrefs.Save();
    }

    private void StoryClick() {
        animator.speed = 1;
        animator.SetTrigger("ToStory");
        
        PlayerPrefs.SetInt("MenuState", 0);
        PlayerPrefs.Save();
    }

    // Update is called once per frame
    private void Update() {
        // Fits the background to the camera view each frame: height is twice the orthographic size
        // and width that times the aspect, e.g. size 5 at 16:9 gives 10 by about 17.8.
        var screenHeight = 2.0f * Camera.main.orthographicSize;
        bg.Resize(screenHeight * Camera.main.aspect, screenHeight);

        if (!Responsive.IsMobile() && Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
}
