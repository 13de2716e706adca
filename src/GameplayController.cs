/*
 * Runs one gameplay session on a scrolling multi-lane road. Start reads the static mode and
 * levelID, then builds the background, lanes, ammo icons and player car. Update then drives speed,
 * distance, fuel, difficulty stages and spawning each frame. A level's difficultyStates are walked
 * in order by distance, and finishing the last one saves gears and a completion flag. When fuel
 * runs out or Stop is called, active goes false, speed brakes below zero, and the game-over screen
 * follows. Other objects call back in through ApplyBonus, ApplyScore, UseAmmo, Obstacles and
 * DecreasEnemiesCount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class GameplayController : MonoBehaviour
{
    public enum GameMode { Story, Arcade };
    /// <summary>
    /// Static so another scene can set these before this one loads; they keep their values across
    /// scene reloads and restarts.
    /// </summary>
    public static GameMode mode = GameMode.Arcade;
    /// <summary>
    /// -1 means no level chosen; Start uses this value as the index into levels.
    /// </summary>
    public static int levelID = -1;
    /// <summary>
    /// When not -1, replaces both the saved car level and the tutorial car level in Start.
    /// </summary>
    private static int playerLevelOverride = -1;
    /// <summary>
    /// When true, gears, level completion and best score are not written to PlayerPrefs.
    /// </summary>
    private static bool dontSaveProgress = false;
    /// <summary>
    /// When true, the spawn immortality set in Start is never lifted.
    /// </summary>
    private static bool playerImmortal = false;

    [Header("Gameplay")]
    public float playerXPosKoeff;
    /// <summary>
    /// Share of fuel capacity: above it speed rises each frame, at or below it speed falls and the
    /// HUD speed arrow turns red and flips.
    /// </summary>
    public float partOfLeftFuelToDecSpeed;

    /// <summary>
    /// When levelID equals tutorialLevelID, the car is built at tutorialCarLevel and the game-over
    /// upgrade option is hidden.
    /// </summary>
    public int tutorialLevelID;
    public uint tutorialCarLevel;

    /// <summary>
    /// Taken from the chosen car level in Start; the capacity caps both starting fuel and fuel
    /// pickups.
    /// </summary>
    private int maxFuelLiters;
    private float fuelLitersPerKm;

    [Header("Progression")]
    public LevelDescriptor[] levels;
    private LevelDescriptor currentLevel;
    /// <summary>
    /// Sum of all stage lengths, or 0 when any stage has length 0; 0 keeps the progress bar hidden.
    /// </summary>
    private int totalDistance;
    /// <summary>
    /// Index of the current stage; once it equals difficultyStates.Length the level counts as
    /// finished.
    /// </summary>
    private int difficultyIndex;
    /// <summary>
    /// Distance at which the current stage began; the stage ends once distance passes this plus its
    /// durationDistance.
    /// </summary>
    private float difficultyStartDistance;

    private Resolution resolution;
    private float camWidth;
    private float camHeight;
    /// <summary>
    /// Positions of the scene objects named "lane 1", "lane 2" and so on, indexed by lane number
    /// from 0.
    /// </summary>
    private Vector3[] lanes;
    /// <summary>
    /// Time of the last spawn roll, so spawning happens at most once per second.
    /// </summary>
    private float prevTime;

    [Header("Prefabs")]
    public GameObject level;
    public GameObject road;
    public GameObject player;
    public GameObject bonusAmmo;
    public GameObject bonusFuel;
    public GameObject bonusCoin;

    [Header("UI")]
    public GameObject canvas;
    public GameObject pause;
    public Button buttonPauseRestart;
    public Button buttonPauseBack;
    public Button buttonPauseContinue;
    public GameObject gameOver;
    public GameObject arcadeGOControls;
    public Button buttonGORestart;
    public GameObject storyGOControls;
    public Button buttonStoryGoRestart;
    public Button buttonStoryGoUpgrade;
    public GameObject objectGOUpgradeStory;
    public Button buttonGOBack;
    public Button buttonGOUpgrade;
    public Text textGOGears;
    public Text textGOScore;
    public Text textGOHint;
    public Text textGOGearsTotal;
    public AudioClip sndLevelComplete;
    public GameObject flyingScore;
    public AnimationClip flyingScoreAnimClip;
    /// <summary>
    /// Time the last coin was taken; a coin within three quarters of the flying-score clip length
    /// adds into the previous popup.
    /// </summary>
    private float lasFlyingScoreTick;
    private GameObject prevFlyingScore;
    /// <summary>
    /// Running total shown in the reused popup.
    /// </summary>
    private int flyingScoreCombo;

    public GameObject messageGirl;
    public GameObject messageGirlTalk;
    /// <summary>
    /// Probability from 0 to 1 that LegrethaSpeech starts a speech.
    /// </summary>
    public float speechChance;

    [Header("HUD")]
    public GameObject hud;
    public GameObject lowFuel;
    public GameObject progression;
    public RectTransform progressionCar;
    public Text textScore;
    public Text textGears;
    public Text textSpeed;
    public Image arrowSpeed;
    public Image arrowFuel;
    public Image lampFuel;
    public Image barHealth;
    public Text textAmmo;
    public GameObject clip;
    public Transform cartridge;
    /// <summary>
    /// One icon per round of a cartridge; UpdateHUD shows as many as remain in the current
    /// cartridge.
    /// </summary>
    private GameObject[] clips;
    private List<GameObject> obstacles = new List<GameObject>();

    /// <summary>
    /// False once the run is stopping; Update then only brakes and ends the session. A fuel pickup
    /// sets it back to true.
    /// </summary>
    private bool active;
    private GameObject gamePlayer;
    /// <summary>
    /// True while the spawn immortality from Start is still in effect.
    /// </summary>
    private bool playerTempImmortalFlag;
    private BackgroundController bgController;
    /// <summary>
    /// Scroll speed in road-sprite widths per second; GetCurrentRoadSpeed turns it into world
    /// units.
    /// </summary>
    private float currentGameSpeed;
    private int score;
    private int gears;
    /// <summary>
    /// Gears already added to the saved total when the level was finished, subtracted at game over
    /// so they are not counted twice.
    /// </summary>
    private int gearsSaved;
    /// <summary>
    /// Meters travelled this run.
    /// </summary>
    private float distance;
    private float fuel;
    private float time;
    private int ammo;
    /// <summary>
    /// Enemies counted as alive: raised on each spawn, lowered through DecreasEnemiesCount.
    /// </summary>
    private int enemiesCount;

    /// <summary>
    /// Converts world units to meters for distance, fuel use and the speed readout.
    /// </summary>
    private const float metersPerUnit = 3f;
    private const float obstaclesOffsetZ = 0.05f; /* to sort sprites properly */
    private const float enemiesOffsetZ = -0.05f; /* to sort sprites properly */
    /// <summary>
    /// Used both for the end-of-run slowdown and for climbing back to the start speed; at 0.25, a
    /// speed of 1 takes 4 seconds to brake to 0.
    /// </summary>
    private const float brakingSpeed = 0.25f; /* From 0 to maximum speed per sec */
    /// <summary>
    /// Rounds per cartridge, and also the number of clip icons made in Start.
    /// </summary>
    private const int ammoCartridgeSize = 30;

    public int Ammo()
    {
        return ammo;
    }

    /// <summary>
    /// Spends one round and returns true, or returns false with nothing spent when none are left.
    /// </summary>
    public bool UseAmmo()
    {
        if (ammo <= 0)
            return false;
        ammo--;
        return true;
    }

    public float GetScreenWidth()
    {
        return camWidth;
    }

    public float GetScreenHeight()
    {
        return camHeight;
    }

    public Vector3 GetLane(int idx)
    {
        // idx must be 0 to MaxLane; lanes is filled in Start, so this works only after Start.
        return lanes[idx];
    }

    public float GetBrackingSpeed()
    {
        return brakingSpeed;
    }

    public float GetCurrentRoadSpeed()
    {
        // Multiplies currentGameSpeed by the road sprite's world width (pixel width /
        // pixelsPerUnit * x scale). For example, a 512 px sprite at 100 px/unit and scale 1 is
        // 5.12 units wide, so speed 2 gives 10.24 units per second.
        Sprite roadSprite = road.GetComponent<SpriteRenderer>().sprite;
        float barriersWidth = roadSprite.rect.size.x / roadSprite.pixelsPerUnit * road.transform.localScale.x;
        return currentGameSpeed * barriersWidth;
    }

    public void LegrethaSpeech()
    {
        // Random float from 0 to 1; below speechChance a speech is started.
        if (Random.Range(0f, 1f) < speechChance)
        {
            messageGirlTalk.GetComponent<LegrethaTalk>().DoSpeech();
        }
    }

    public ref List<GameObject> Obstacles()
    {
        // Returned by reference, so callers add to and remove from the same list this controller
        // keeps.
        return ref obstacles;
    }

    public void DecreasEnemiesCount()
    {
        enemiesCount--;
    }

    public void ApplyGear(int amount)
    {
        gears += amount;
    }

    public void ApplyScore(int amount, Vector3 position, bool usePrevious = false)
    {
        // Adds to score and shows a "+n" label at the world position. With usePrevious and a live
        // previous label, that label is reused and shows the running combo; coins of 10 and 10
        // show +10, then +20.
        this.score += amount;

        // A destroyed popup compares equal to null in Unity, so a new one is made once the old one
        // is gone.
        if (!usePrevious || prevFlyingScore == null)
            prevFlyingScore = Instantiate(flyingScore, canvas.transform);
        else
            amount = flyingScoreCombo + amount;

        flyingScoreCombo = amount;
        prevFlyingScore.GetComponent<Text>().text = "+" + amount;

        RectTransform rectTransform = canvas.GetComponent<RectTransform>();
        Vector3 worldPos = Camera.main.WorldToViewportPoint(position);
        // Maps the viewport point (0 to 1) to anchored coordinates centred on the canvas, so
        // viewport 0.5, 0.5 lands at 0, 0.
        prevFlyingScore.GetComponent<RectTransform>().anchoredPosition = new Vector2(worldPos.x * rectTransform.sizeDelta.x - rectTransform.sizeDelta.x * 0.5f, worldPos.y * rectTransform.sizeDelta.y - rectTransform.sizeDelta.y * 0.5f);
    }

    public void ApplyBonus(BonusContainer bonus, Vector3 position)
    {
        switch (bonus.type)
        {
            case BonusContainer.Type.Coin:
                // Quick successive coins merge into one popup; each coin also adds one gear and
                // restarts the combo timer.
                ApplyScore(bonus.amount, position, (Time.timeSinceLevelLoad - lasFlyingScoreTick) < flyingScoreAnimClip.length * 0.75f);
                ApplyGear(1);
                lasFlyingScoreTick = Time.timeSinceLevelLoad;
                break;
            case BonusContainer.Type.Score:
                ApplyScore(bonus.amount, position);
                break;
            case BonusContainer.Type.Fuel:
                // Setting active again lets a run that was slowing after the tank ran dry carry
                // on.
                active = true;
                fuel += bonus.amount;
                if (fuel > maxFuelLiters)
                    fuel = maxFuelLiters;
                break;
            case BonusContainer.Type.Ammo:
                ammo += bonus.amount;
                break;
        }
    }

    private void UpdateScreenSize()
    {
        // Orthographic size is half the view height, so size 5 at 16:9 gives 10 by about 17.78
        // units. This is called every frame so the background follows window changes.
        camHeight = 2f * Camera.main.orthographicSize;
        camWidth = camHeight * Camera.main.aspect;
        bgController.Resize(camWidth, camHeight);
    }

    // Use this for initialization
    void Start()
    {
        Cursor.visible = false;
        // The pause menu sets timeScale to 0, and a restart from there reloads the scene, so it is
        // reset here.
        Time.timeScale = 1f;
        // A Sound value of 1 (the default) leaves audio on; any other value pauses the listener.
        AudioListener.pause = PlayerPrefs.GetInt("Sound", 1) == 1 ? false : true;
        buttonPauseBack.onClick.AddListener(BackClick);
        buttonPauseRestart.onClick.AddListener(RestartClick);
        buttonPauseContinue.onClick.AddListener(ContinueClick);
        buttonGOBack.onClick.AddListener(BackClick);
        buttonGORestart.onClick.AddListener(RestartClick);
        buttonStoryGoRestart.onClick.AddListener(RestartClick);
        buttonGOUpgrade.onClick.AddListener(UpgradeClick);
        buttonStoryGoUpgrade.onClick.AddListener(UpgradeClick);

        // The background must exist before UpdateScreenSize, which resizes it.
        bgController = Instantiate(level).GetComponent<BackgroundController>();
        bgController.Setup(this);
        // currentGameSpeed is still 0 here; Update sets the scroll speed every frame.
        bgController.SetScrollSpeed(currentGameSpeed);

        UpdateScreenSize();

        // One entry per lane from 0 to MaxLane; each matching "lane n" object must exist in the
        // scene.
        lanes = new Vector3[(int)BasicMovement.MaxLane() + 1];
        for (int i = 0; i < lanes.Length; i++)
        {
            lanes[i] = GameObject.Find("lane " + (i + 1)).transform.position;
        }

        Debug.Log((mode == GameMode.Arcade ? "Arcade" : "Story") + " Level:" + levelID);
        if (levelID == -1)
            Debug.LogError("Gameplay level not set!");
        currentLevel = levels[levelID];
        currentGameSpeed = currentLevel.startGameSpeed;
        ammo = currentLevel.startAmmo;
        // All ammoCartridgeSize icons are made whatever the starting ammo; UpdateHUD hides the
        // unused ones.
        clips = new GameObject[ammoCartridgeSize];
        for (int i = 0; i < ammoCartridgeSize; i++)
            clips[i] = Instantiate(clip, cartridge);
        fuel = currentLevel.startFuelLiters;
        score = 0;
        gears = 0;
        distance = 0f;
        difficultyStartDistance = 0f;
        // Sums stage lengths for the progress bar. A stage of length 0 never ends, so the total
        // becomes 0: lengths 500, 700, 800 give 2000, while 500, 0 give 0.
        for (int i = 0; i < currentLevel.difficultyStates.Length; i++)
        {
            totalDistance += currentLevel.difficultyStates[i].durationDistance;
            if (currentLevel.difficultyStates[i].durationDistance == 0)
            {
                totalDistance = 0;
                break;
            }
        }
        if (totalDistance != 0)
            progression.SetActive(true);
        // difficultyIndex is 0 here, so this announces the first stage; difficultyStates needs at
        // least one entry.
        Debug.Log("Difficulty State:" + currentLevel.difficultyStates[difficultyIndex].name);
        if (currentLevel.difficultyStates[difficultyIndex].message.Length > 0)
        {
            messageGirl.GetComponent<Legretha>().ShowMessage(currentLevel.difficultyStates[difficultyIndex].message);
        }

        // Car level priority is the override first, then the tutorial level, then the saved
        // PlayerLevel (default 0).
        uint playerLevel = (uint)PlayerPrefs.GetInt("PlayerLevel", 0);
        if (levelID == tutorialLevelID)
            playerLevel = tutorialCarLevel;
        if (playerLevelOverride != -1) /* Debug test purpose */
            playerLevel = (uint)playerLevelOverride;

        gamePlayer = Instantiate(player);
        PlayerController playerController = gamePlayer.GetComponent<PlayerController>();
        // The car starts immortal; Update lifts this after three seconds unless playerImmortal is
        // set.
        playerController.immortal = true;
        playerTempImmortalFlag = true;
        playerController.Setup(this, playerLevel);

        // Places the car on lane two's row (index 1), moved left of it by playerXPosKoeff screen
        // widths.
        gamePlayer.transform.position = new Vector3(lanes[1].x - camWidth * playerXPosKoeff, gamePlayer.transform.position.y, lanes[1].z);
        gamePlayer.GetComponent<BasicMovement>().SetToLane(BasicMovement.Lane.Two);

        maxFuelLiters = playerController.carLevels[playerLevel].fuelCapacity;
        if (fuel > maxFuelLiters) /* If player has fully load by default */
            fuel = maxFuelLiters;

        fuelLitersPerKm = playerController.carLevels[playerLevel].fuelLitersPerKm;
        // Starts the spawn timer now, so the first spawn roll comes a second later.
        prevTime = Time.timeSinceLevelLoad;
        active = true;

        // The event name ends in Arcade or Story; levelID is sent under "difficulty" in arcade and
        // "level" in story.
        Analytics.CustomEvent("GameStart" + (mode == GameMode.Arcade ? "Arcade" : "Story"), new Dictionary<string, object>
        {
            { mode == GameMode.Arcade? "difficulty" : "level" , levelID }
        });
    }

    // Update is called once per frame
    void Update()
    {
        UpdateScreenSize(); // resize when changed

        // Debug labels are rebuilt each frame only while the DebugWindow component is enabled.
        if (GetComponent<DebugWindow>().isActiveAndEnabled)
            UpdateDebugUI();

        if (Input.GetKeyDown(KeyCode.Escape) && !pause.activeSelf && active) // Can hide only in game
        {
            // Pausing sets timeScale to 0, which stops all deltaTime-based changes; ContinueClick
            // undoes each of these steps.
            pause.SetActive(true);
            hud.SetActive(false);
            Cursor.visible = true;
            Time.timeScale = 0f;
        }

        if (pause.activeSelf) // don't change game states if screen hide
            return;

        // Lifts the spawn immortality once three seconds have passed, one time only, provided the
        // car still exists and playerImmortal is off.
        if (gamePlayer != null && Time.timeSinceLevelLoad > 3.0f && playerTempImmortalFlag && !playerImmortal)
        {
            PlayerController _player = null;
            if (gamePlayer.TryGetComponent(out _player))
            {
                playerTempImmortalFlag = false;
                _player.immortal = false;
            }
        }

        UpdateHUD();

        /* End game scenario */
        if (!active) // Player death, slow motion ending
        {
            // The session ends only after speed drops below zero. Speed is then set to exactly 0,
            // the car is killed and the game-over screen shown, so later frames pass both branches
            // and do nothing.
            if (currentGameSpeed < 0)
            {
                currentGameSpeed = 0.0f;
                bgController.SetScrollSpeed(currentGameSpeed);
                if (gamePlayer != null)
                    gamePlayer.GetComponent<LivesContainer>().Kill();
                EndGameSession();
            }
            else if (currentGameSpeed != 0.0f)
            {
                // From speed 1, braking at 0.25 per second reaches zero in about 4 seconds.
                currentGameSpeed -= brakingSpeed * Time.deltaTime;
                bgController.SetScrollSpeed(currentGameSpeed);
            }
            return;
        }

        /* Inagme scenario */
        /* Slowly increase game speed to start game speed */
        if (currentGameSpeed < currentLevel.startGameSpeed)
            currentGameSpeed += brakingSpeed * Time.deltaTime;
        /* While level going on - increase speed */
        currentGameSpeed += ((fuel > maxFuelLiters * partOfLeftFuelToDecSpeed) ? 1f : -1f) * currentLevel.speedIncrementPerMin / 60f * Time.deltaTime;

        // Before this cap, speed first climbs toward startGameSpeed at brakingSpeed, then moves by
        // speedIncrementPerMin per minute: up while fuel is above the partOfLeftFuelToDecSpeed
        // share, down otherwise. For example, 0.6 per minute is 0.01 per second.
        if (currentGameSpeed > currentLevel.maximumGameSpeed)
            currentGameSpeed = currentLevel.maximumGameSpeed;
        bgController.SetScrollSpeed(currentGameSpeed);
        
        /* Difficulty and level progression */
        if (difficultyIndex != currentLevel.difficultyStates.Length)
        {
            // A stage ends once the distance covered in it exceeds its durationDistance, and a
            // length of 0 never ends. Nothing spawns on the frame a stage changes.
            if (currentLevel.difficultyStates[difficultyIndex].durationDistance != 0 && currentLevel.difficultyStates[difficultyIndex].durationDistance < distance - difficultyStartDistance)
            {
                difficultyIndex++;
                if (difficultyIndex == currentLevel.difficultyStates.Length)
                {
                    Analytics.CustomEvent("GameFinishStory", new Dictionary<string, object>
                    {
                        { "gears", gears },
                        { "level" , levelID }
                    });
                    GetComponent<AudioSource>().PlayOneShot(sndLevelComplete);
                    if (!dontSaveProgress)
                    {
                        // Adds this run's gears to the saved total and marks Level<id> as done;
                        // gearsSaved keeps EndGameSession from adding them again.
                        PlayerPrefs.SetInt("Gears", gears + PlayerPrefs.GetInt("Gears", 0));
                        gearsSaved = gears;
                        PlayerPrefs.SetInt("Level" + levelID.ToString(), 1);
                        PlayerPrefs.Save();
                    }
                    PlayerController player = gamePlayer.GetComponent<PlayerController>();
                    // The car is made immortal and set up again at its current level with a null
                    // controller.
                    player.immortal = true;
                    player.Setup(null, player.GetCarLevel());
                    // In story mode the scene fades to the map after 5 seconds. In arcade the run
                    // goes on with no more spawning, since difficultyIndex now equals the stage
                    // count.
                    if (mode == GameMode.Story)
                    {
                        StartCoroutine(GoToMap(5f));
                    }
                    // Returning skips this frame's distance and fuel update.
                    return;
                }
                else
                {
                    // The next stage measures its length from here.
                    difficultyStartDistance = distance;
                    Debug.Log("Difficulty State:" + currentLevel.difficultyStates[difficultyIndex].name);
                    if (currentLevel.difficultyStates[difficultyIndex].message.Length > 0)
                    {
                        messageGirl.GetComponent<Legretha>().ShowMessage(currentLevel.difficultyStates[difficultyIndex].message);
                    }
                }
            }
            else
                SpawnEnemiesAndObstacles(currentLevel.difficultyStates[difficultyIndex]);
        }

        time = Time.timeSinceLevelLoad;
        // Meters this frame are world units per second times metersPerUnit times the frame time.
        // Fuel is burned per kilometer, so 30 m at 8 L/km uses 0.24 L.
        float deltaDistance = GetCurrentRoadSpeed() * metersPerUnit * Time.deltaTime;
        distance += deltaDistance;
        // Empty fuel stops the run, and the slowdown and game over follow in later frames unless a
        // fuel pickup restarts it.
        if (fuel <= 0f)
        {
            fuel = 0f;
            Stop();
        }
        else
        {
            fuel -= deltaDistance / 1000f * fuelLitersPerKm;
        }
    }

    public GameObject Player()
    {
        return gamePlayer;
    }

    public void Stop()
    {
        active = false;
    }

    private void UpdateHUD()
    {
        textScore.text = score.ToString();
        textGears.text = gears.ToString();
        // World units per second times 3 gives meters per second, and times 3600 / 1000 gives
        // km/h; 10 units per second reads 108.
        textSpeed.text = ((int)(GetCurrentRoadSpeed() * metersPerUnit * 60f * 60f / 1000f)).ToString();
        if (totalDistance != 0)
            progressionCar.anchoredPosition = new Vector2((distance > totalDistance) ? 260f : (140f + 1f / totalDistance * distance * 120f), progressionCar.anchoredPosition.y);

        if (fuel / maxFuelLiters > partOfLeftFuelToDecSpeed)
        {
            arrowSpeed.color = Color.green;
            arrowSpeed.rectTransform.rotation = Quaternion.Euler(0f, 0f, 0f);
        }
        else
        {
            arrowSpeed.color = Color.red;
            arrowSpeed.rectTransform.rotation = Quaternion.Euler(0f, 0f, 180f);
        }

        if (gamePlayer)
        {
            LivesContainer lives = gamePlayer.GetComponent<LivesContainer>();
            // Fill is the share of lives left; the colour runs from red when empty to orange when
            // full.
            barHealth.fillAmount = (float)lives.Lives() / lives.maxLives;
            barHealth.color = Color.Lerp(Color.red, new Color(235f / 255f, 161f / 255f, 24f / 255f), barHealth.fillAmount);
        }

        // The needle turns from 90 degrees when empty to -90 when full; half a tank points at 0.
        arrowFuel.GetComponent<RectTransform>().rotation = Quaternion.Euler(new Vector3(0f, 0f, 90f - 180f / maxFuelLiters * fuel));
        float fuelPercentage = 100f / maxFuelLiters * fuel;
        // Below 25% the lamp is red and the low-fuel warning shows, below 50% it is yellow,
        // otherwise black.
        if (fuelPercentage < 25f)
        {
            lampFuel.color = Color.red;
            lowFuel.SetActive(true);
        }
        else if (fuelPercentage < 50f)
        {
            lampFuel.color = Color.yellow;
            lowFuel.SetActive(false);
        }
        else
        {
            lampFuel.color = Color.black;
            lowFuel.SetActive(false);
        }

        // Counts full cartridges left after the current one: 30 rounds show 0, 31 to 60 show 1,
        // and Abs keeps 0 rounds at 0.
        textAmmo.text = Mathf.FloorToInt(Mathf.Abs((ammo - 1f) / ammoCartridgeSize)).ToString();
        // Rounds in the current cartridge, where a non-zero multiple of 30 shows a full cartridge:
        // 30 shows 30, 31 shows 1, 0 shows none.
        int visibleCartridges = (ammo != 0 && ammo % ammoCartridgeSize == 0) ? ammoCartridgeSize : ammo % ammoCartridgeSize;
        for (int i = 0; i < ammoCartridgeSize; i++)
            clips[i].SetActive(i < visibleCartridges);
    }

    private void UpdateDebugUI()
    {
        DebugWindow window = GetComponent<DebugWindow>();
        window.ClearLabels();
        window.AddLabel("Score: " + score);
        window.AddLabel("Gears: " + gears);
        // Minutes and two-digit seconds, so 125 seconds reads 2:05.
        window.AddLabel("Time: " + string.Format("{0}:{1:00}", (int)time / 60, (int)time % 60));
        window.AddLabel("Speed: " + ((int)(GetCurrentRoadSpeed() * metersPerUnit * 60f * 60f / 1000f)).ToString() + "km/h");
        // Under 1000 m shows whole meters, otherwise kilometers with three decimals.
        window.AddLabel("Distance: " + (distance < 1000 ? ((int)distance).ToString() + "m" : (distance / 1000f).ToString("#.000") + "km"));
        window.AddLabel("Total Distance: " + (totalDistance / 1000f).ToString("#.000") + "km");
        int lives = 0;
        if (gamePlayer)
            lives = gamePlayer.GetComponent<LivesContainer>().Lives();
        window.AddLabel("Lives: " + lives);
        window.AddLabel("Fuel: " + ((int)(100f / maxFuelLiters * fuel)).ToString() + "%");
        window.AddLabel("Ammo: " + ammo);
    }

    private void SpawnEnemiesAndObstacles(LevelDescriptor.DifficultyState state)
    {
        // Makes three separate rolls at most once per second: one obstacle, a batch of enemies and
        // one bonus.
        if (Time.timeSinceLevelLoad - prevTime < 1f)
            return;
        prevTime = Time.timeSinceLevelLoad;

        /* Obstacle spawning */
        int spawnChance = Random.Range(0, 100);
        // Random.Range(0, 100) returns 0..99, so a probability of 0 never passes and 100 always
        // does.
        if (spawnChance < state.obstacleProbability && state.obstacles.Length > 0)
        {
            // The lane is drawn from 0 to MaxLane inclusive.
            BasicMovement.Lane lane = (BasicMovement.Lane)Random.Range(0, (int)BasicMovement.MaxLane() + 1);
            Vector3 position = lanes[(int)lane];
            GameObject prefab = state.obstacles[Random.Range(0, state.obstacles.Length)];
            GameObject obj = Instantiate(prefab);
            Obstacle obstacle = obj.GetComponent<Obstacle>();

            /* collision hack */
            if (obstacle.doubleLaned)
            {
                if (lane != BasicMovement.Lane.One || lane != BasicMovement.MaxLane())
                {
                    lane = (Random.Range(0, 2) == 0) ? BasicMovement.Lane.One : BasicMovement.MaxLane();
                    position = lanes[(int)lane];
                }
                // The obstacle is moved halfway toward the next lane from lane One, or toward the
                // previous lane from the last lane, so it sits across two lanes.
                if (lane == BasicMovement.Lane.One)
                {
                    position.y += (lanes[(int)lane + 1].y - position.y) / 2f;
                } else {
                    position.y -= (position.y - lanes[(int)lane - 1].y) / 2f;
                }
            }

            // Just off the right edge: half a screen plus the sprite width right of the lane,
            // raised by the origin's absolute y and shifted by obstaclesOffsetZ for sorting.
            obj.transform.position = new Vector3(position.x + camWidth / 2f + obj.GetComponent<SpriteRenderer>().bounds.size.x, position.y + Mathf.Abs(obstacle.origin.position.y), position.z + obstaclesOffsetZ);
            obstacle.Setup(lane, this);
            obstacles.Add(obj);
        }

        /* Enemies spawning */
        spawnChance = Random.Range(0, 100);
        // With no enemies counted, a spawn happens without the probability roll.
        if (enemiesCount == 0 || (spawnChance < state.enemyProbability && state.enemies.Length > 0))
        {
            for (int i = 0; i < state.spawnAtOnceEnemies; i++)
            {
                // Hitting the cap ends the loop; bonuses are still rolled on that tick.
                if (enemiesCount >= state.maximumEnemiesCount)
                    break; // maximum enemies on scene
                enemiesCount++;

                BasicMovement.Lane lane = (BasicMovement.Lane)Random.Range(0, (int)BasicMovement.MaxLane() + 1);
                Vector3 position = lanes[(int)lane];
                GameObject prefab = state.enemies[Random.Range(0, state.enemies.Length)];
                GameObject car = Instantiate(prefab);
                BasicEnemyAI enemy = car.GetComponent<BasicEnemyAI>();
                enemy.Setup(this);

                // Fat enemies go in lane One or the last lane and always enter from the right.
                if (enemy.isFat)
                {
                    if (lane != BasicMovement.Lane.One || lane != BasicMovement.MaxLane())
                    {
                        lane = (Random.Range(0, 2) == 0) ? BasicMovement.Lane.One : BasicMovement.MaxLane();
                        position = lanes[(int)lane];
                    }
                }

                // Half a screen plus the car width puts it just off-screen; non-fat cars enter
                // from the left half the time.
                float offsetX = camWidth / 2f + car.GetComponent<SpriteRenderer>().bounds.size.x;
                if (!enemy.isFat && Random.Range(0, 2) == 1)
                    offsetX *= -1f;

                BasicMovement movement = car.GetComponent<BasicMovement>();
                car.transform.position = new Vector3(
                    position.x + offsetX,
                    position.y + movement.WheelsOffset(),
                    position.z + enemiesOffsetZ);
                movement.zOffset += enemiesOffsetZ; /* wheel offset accounting + bonus spawn */
                movement.SetToLane(lane);
            }
        }

        // The range is widened past 100 when the bonus chances add up to more than 100. Each range
        // starts where the one before ends, so a roll below their sum always spawns a bonus.
        spawnChance = Random.Range(0, Mathf.Max(100, state.coinProbability + state.fuelProbability + state.ammoProbability));
        // Coins form a row of minimumCoinsInRow to maximumCoinsInRow inclusive in one lane,
        // starting at the right screen edge, spaced one coin width apart.
        if (spawnChance < state.coinProbability) // coins
        {
            BasicMovement.Lane lane = (BasicMovement.Lane)Random.Range(0, (int)BasicMovement.MaxLane() + 1);
            int coinsInRow = Random.Range(state.minimumCoinsInRow, state.maximumCoinsInRow + 1);
            float width = bonusCoin.GetComponent<SpriteRenderer>().bounds.size.x;
            float offsetX = camWidth / 2f;
            for (int i = 0; i < coinsInRow; i++)
            {
                GameObject coin = Instantiate(bonusCoin, lanes[(int)lane] + new Vector3(offsetX, 0f, 0f), Quaternion.identity);
                coin.GetComponent<ObjectMove>().Setup(this);
                offsetX += width;
            }
        }
        else if (spawnChance >= state.coinProbability && spawnChance < state.coinProbability + state.fuelProbability) // fuel
        {
            // With coin 20, fuel 10 and ammo 5 the roll is 0 to 99: 0-19 gives coins, 20-29 fuel,
            // 30-34 ammo and 35-99 nothing.
            BasicMovement.Lane lane = (BasicMovement.Lane)Random.Range(0, (int)BasicMovement.MaxLane() + 1);
            GameObject bonus = Instantiate(bonusFuel, lanes[(int)lane] + new Vector3(camWidth / 2f + bonusFuel.GetComponent<SpriteRenderer>().bounds.size.x, 0f, 0f), Quaternion.identity);
            bonus.GetComponent<ObjectMove>().Setup(this);
        }
        else if (spawnChance >= state.coinProbability + state.fuelProbability && spawnChance < state.coinProbability + state.fuelProbability + state.ammoProbability) // ammo
        {
            BasicMovement.Lane lane = (BasicMovement.Lane)Random.Range(0, (int)BasicMovement.MaxLane() + 1);
            GameObject bonus = Instantiate(bonusAmmo, lanes[(int)lane] + new Vector3(camWidth / 2f + bonusAmmo.GetComponent<SpriteRenderer>().bounds.size.x, 0f, 0f), Quaternion.identity);
            bonus.GetComponent<ObjectMove>().Setup(this);
        }
    }

    private void EndGameSession()
    {
        // Difficulty defaults to 2 and sets the score multiplier: 0 doubles, 1 gives 1.5, and 2 or
        // any other value keeps 1.
        int difficulty = PlayerPrefs.GetInt("Difficulty", 2);
        Cursor.visible = true;
        arcadeGOControls.SetActive(mode == GameMode.Arcade);
        storyGOControls.SetActive(mode == GameMode.Story);
        if (levelID == tutorialLevelID)
            objectGOUpgradeStory.SetActive(false); // Can't upgrade during tutorial

        Analytics.CustomEvent("GameOver" + (mode == GameMode.Arcade ? "Arcade" : "Story"), new Dictionary<string, object>
        {
            { "distance", distance},
            { "score", score},
            { "gears", gears},
            { "time", time},
            { mode == GameMode.Arcade ? "difficulty" : "level" , mode == GameMode.Arcade ? difficulty : levelID }
        });

        int bestScore = PlayerPrefs.GetInt("BestScore", 0);
        int gearsEarned = gears;
        float scoreMultiplier = 1.0f;
        switch (difficulty)
        {
            case 0: scoreMultiplier = 2.0f; break;
            case 1: scoreMultiplier = 1.5f; break;
            case 2: scoreMultiplier = 1.0f; break;
        }

        textGOGears.text = gearsEarned.ToString();
        // Gears saved when the level was finished are already in the total.
        int totalGears = gearsEarned - gearsSaved + PlayerPrefs.GetInt("Gears", 0);
        // After finishing with 40 gears and 100 stored, the total is 140 with gearsSaved 40, so 40
        // - 40 + 140 stays 140.
        if (!dontSaveProgress)
            PlayerPrefs.SetInt("Gears", totalGears);

        textGOGearsTotal.text = totalGears.ToString();

        int baseScore = score;
        // Score becomes the multiplied value; 1200 at difficulty 1 shows "1200 x 1.5 = 1800".
        score = (int)(score * scoreMultiplier);
        textGOScore.text = baseScore.ToString() + " x " + scoreMultiplier.ToString() + " = " + score.ToString();
        // A new best is stored unless saving is off, and it is always sent to the scene's
        // leaderboard under the saved Name, default "Player".
        if (score > bestScore)
        {
            if (!dontSaveProgress)
                PlayerPrefs.SetInt("BestScore", score);
            dreamloLeaderBoard.GetSceneDreamloLeaderboard().AddScore(PlayerPrefs.GetString("Name", "Player"), score);
            textGOHint.text = "You set new record!";
        }
        else
        {
            textGOHint.color = Color.white;
            textGOHint.text = "You did not beat your record.";
        }

        PlayerPrefs.Save();
        
        hud.SetActive(false);
        gameOver.SetActive(true);
    }

    private void BackClick()
    {
        // Resets timeScale, which the pause menu sets to 0, before fading out.
        Time.timeScale = 1f;

        if (mode == GameMode.Arcade || levelID == 0)
        {
            // Arcade runs and level 0 return to the menu.
            Initiate.Fade("Menu", Color.black, 4f);
        }
        else  // story mode back to map directly
            Initiate.Fade("Map", Color.black, 4f);
    }

    private void RestartClick()
    {
        // Reloading the scene runs Start again; the static settings carry over.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void UpgradeClick()
    {
        // Loads the upgrade scene on top of this one.
        SceneManager.LoadScene("Upgrade", LoadSceneMode.Additive);
    }

    private void ContinueClick()
    {
        pause.SetActive(false);
        hud.SetActive(true);
        Cursor.visible = false;
        Time.timeScale = 1f;
    }

    IEnumerator GoToMap(float delay)
    {
        // Waits delay seconds, starts a fade to Map, and repeats while the coroutine runs.
        while (true)
        {
            yield return new WaitForSeconds(delay);
            Initiate.Fade("Map", Color.black, 4f);
        }
    }
}
