// The host's scenes: each builder makes in code the objects that the game's scripts look up or
// that their fields need, in place of Unity's scene files and prefabs. Prefabs sit under an
// inactive parent; art is blank. UI objects are named after the script field they fill.
using System.Linq;
using Lexic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each builder below fills an empty scene through the same helper chain: Make creates and places
/// an object, Art gives it a blank sprite, Animated attaches a controller, and the results are
/// assigned straight to the game scripts' fields, so any reference a script needs exists before the
/// scene's first frame.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The five names must match the strings passed to SceneManager.LoadScene, such as "Title",
    /// which Host.Start loads first; Host.Start calls Register only once, guarded by its registered
    /// flag.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Title", Title);
        Engine.RegisterScene("Menu", Menu);
        Engine.RegisterScene("Map", Map);
        Engine.RegisterScene("Upgrade", Upgrade);
        Engine.RegisterScene("Gameplay", Gameplay);
    }

    /// <summary>
    /// The title scene holds only a camera and the TitleController, and it creates no Button,
    /// Toggle or InputField, so the host's click, toggle and type commands find nothing here.
    /// </summary>
    private static void Title()
    {
        Camera();
        Make("TitleController").AddComponent<TitleController>();
    }

    private static void Menu()
    {
        Camera();
        // Here the inactive prefab parent holds only the leaderboard's row template.
        var prefabs = Prefabs();
        var canvas = Make("UI Canvas").transform;
        var menu = Make("MenuController").AddComponent<MenuController>();
        // Passing null for both arguments puts the background at the scene root and leaves its
        // layer decoration arrays unset.
        menu.bg = Background(null, null);
        menu.cursorImage = new Texture2D(32, 32);
        // Both states have length 0. Host.Show prints this animator's state, because the
        // MenuController object's name has no "(Clone)" and a controller is attached.
        menu.animator = Animated(menu.gameObject, new RuntimeAnimatorController().AddState("ToStory", 0f).AddState("ToArcade", 0f));
        // Buttons carry the names of the fields they fill, because Host.Find matches on the object
        // name: "click buttonStory" invokes this button's onClick.
        menu.buttonStory = Button("buttonStory", canvas);
        menu.buttonArcade = Button("buttonArcade", canvas);
        menu.buttonStoryPlay = Button("buttonStoryPlay", canvas);
        menu.buttonArcadePlay = Button("buttonArcadePlay", canvas);
        menu.arrowTutor = Make("arrowTutor", canvas);

        var difficulty = Make("DifficultySwitch", canvas).AddComponent<DifficultySwitch>();
        // The order is Hard at y 60, Normal at 0 and Easy at -60. initialStateIndex 2 selects
        // Easy, and the handle's anchoredPosition of (0, -60) below puts it at Easy's positionY
        // from the start.
        difficulty.switchHandleStates = new[] { Difficulty("Hard", 60f, canvas), Difficulty("Normal", 0f, canvas), Difficulty("Easy", -60f, canvas) };
        difficulty.initialStateIndex = 2;
        difficulty.switchingSpeed = 240f;
        difficulty.tolerance = 10f;
        // The handle is a Button's object with an Image added to it, so the host can click it by
        // the name "switchHandle".
        difficulty.switchHandle = Button("switchHandle", canvas).gameObject;
        difficulty.switchHandle.AddComponent<Image>();
        difficulty.switchHandle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -60f);
        difficulty.gearBox = Make("gearBox", canvas);

        var options = Make("GameOptions", canvas).AddComponent<GameOptions>();
        options.toggleSound = Make("toggleSound", canvas).AddComponent<Toggle>();
        options.toggleFullscreen = Make("toggleFullscreen", canvas).AddComponent<Toggle>();
        // Only the fullscreen toggle is set explicitly; the sound toggle keeps its component
        // default. The host's "toggle" command flips either toggle by name.
        options.toggleFullscreen.isOn = false;

        var rename = Make("PlayerRename", canvas).AddComponent<PlayerRename>();
        rename.gameObject.AddComponent<NameGenerator>();
        rename.buttonRename = Button("buttonRename", canvas);
        rename.labelName = Label("labelName", canvas);
        rename.modalWindow = Make("modalWindow", canvas);
        // The window is deactivated before its input field and OK button are created under it, so
        // both start inactive in the hierarchy along with their parent.
        rename.modalWindow.SetActive(false);
        rename.modalInput = Make("modalInput", rename.modalWindow.transform).AddComponent<InputField>();
        rename.modalOk = Button("modalOk", rename.modalWindow.transform);

        var board = Make("Leaderboard", canvas).AddComponent<Leaderboard>();
        // The row template is a Text placed under the inactive prefab parent rather than under the
        // canvas.
        board.itemTemplate = Label("itemTemplate", prefabs).gameObject;
        // The three column parents are children of tableContent, so they sit inside the scrolled
        // content.
        board.tableContent = Make("tableContent", canvas).GetComponent<RectTransform>();
        board.tableRanks = Make("tableRanks", board.tableContent).transform;
        board.tableNames = Make("tableNames", board.tableContent).transform;
        board.tableScore = Make("tableScore", board.tableContent).transform;
        board.scrollRect = Make("scrollRect", canvas).AddComponent<ScrollRect>();
        // At most ten rows are requested for display.
        board.maxToDisplay = 10;
        Make("dreamloLeaderBoard").AddComponent<dreamloLeaderBoard>();
    }

    /// <summary>
    /// Each state gets a 1×1 blank image and a label named "label" plus the state name, whose text
    /// is that name: for example "labelHard" shows "Hard".
    /// </summary>
    private static DifficultySwitch.difficultyState Difficulty(string name, float y, Transform canvas) =>
        new DifficultySwitch.difficultyState { name = name, positionY = y, image = Blank(1f, 1f), label = Label("label" + name, canvas, name) };

    private static void Map()
    {
        Camera();
        var canvas = Make("UI Canvas").transform;
        var map = Make("MapController").AddComponent<MapController>();
        // The gears total is a Text named "text" inside an object named "gears total", so
        // Host.Show prints it as "text: …".
        map.totalGears = Label("text", Make("gears total", canvas).transform);
        map.buttonBack = Button("buttonBack", canvas);
        map.windowDialog = Make("windowDialog", canvas);
        map.dialogText = Label("dialogText", map.windowDialog.transform);
        map.firstSpeaker = Make("firstSpeaker", map.windowDialog.transform).AddComponent<Image>();
        map.secondSpeaker = Make("secondSpeaker", map.windowDialog.transform).AddComponent<Image>();
        map.comicImage = Make("comicImage", map.windowDialog.transform);
        map.comicImage.AddComponent<Image>();
        map.buttonNext = Button("buttonNext", map.windowDialog.transform);
        map.buttons = Make("buttons", canvas);
        // The Play and Upgrade buttons live under this group, which starts inactive.
        map.buttons.SetActive(false);
        map.buttonPlay = Button("buttonPlay", map.buttons.transform);
        map.buttonUpgrade = Button("buttonUpgrade", map.buttons.transform);
        map.restart = Make("restart", canvas);
        // The restart group, with its button, also starts inactive.
        map.restart.SetActive(false);
        map.buttonRestart = Button("buttonRestart", map.restart.transform);
        map.emptySpeaker = Blank(1f, 1f);
        // One guide sprite and one driver sprite are shared by every dialog line, so a speaker
        // keeps the same image across chapters.
        Sprite guide = Blank(1f, 1f), driver = Blank(1f, 1f);
        // The nextLevelID values line up with positions in game.levels from the Gameplay builder:
        // "Tutorial" uses 0, the tutorial level, and "Chapter 1" uses 4, the story chapter. "The
        // End" uses -1 and has no arrow.
        map.story = new[]
        {
            Story("Tutorial", 0, Make("arrowTutorial", canvas),
                Line(false, guide, "Welcome to the road. I am your guide.", null),
                Line(true, driver, "Show me how to drive this thing.", null)),
            Story("Chapter 1", 4, Make("arrowChapter1", canvas),
                Line(false, guide, "Raiders hold the old highway.", Blank(4f, 3f)),
                Line(true, driver, "Then we clear it.", null)),
            Story("The End", -1, null,
                Line(false, guide, "The road is free. Thank you, driver.", null)),
        };
    }

    /// <summary>
    /// params lets each story list its dialog lines inline, in the order they are spoken.
    /// </summary>
    private static MapController.StoryState Story(string name, int level, GameObject arrow, params MapController.DialogState[] dialog) =>
        new MapController.StoryState { name = name, nextLevelID = level, nextLevelArrow = arrow, dialog = dialog };

    /// <summary>
    /// isRight is true for the driver's lines and false for the guide's. accompanyImage is set only
    /// for the raider line, with a 4×3 blank.
    /// </summary>
    private static MapController.DialogState Line(bool isRight, Sprite speaker, string text, Sprite image) =>
        new MapController.DialogState { isRight = isRight, speaker = speaker, text = text, accompanyImage = image };

    private static void Upgrade()
    {
        var canvas = Make("Upgrade Canvas").transform;
        var upgrade = Make("UpgradeController").AddComponent<UpgradeController>();
        upgrade.gameObject.AddComponent<AudioSource>();
        // Idle has length 0; Upgrade lasts 0.5 s and fires DoUpgrade at 0.5 s, its end. No
        // Animator exists on this object yet, so Animated adds one.
        Animated(upgrade.gameObject, new RuntimeAnimatorController().AddState("Idle", 0f).AddState("Upgrade", 0.5f, (0.5f, "DoUpgrade")));
        upgrade.bg = Background(null, null);
        upgrade.buttonBack = Button("buttonBack", canvas);
        upgrade.totalGears = Label("totalGears", canvas);
        upgrade.health = Label("health", canvas);
        upgrade.healthInc = Label("healthInc", canvas);
        upgrade.fuel = Label("fuel", canvas);
        upgrade.fuelInc = Label("fuelInc", canvas);
        upgrade.armor = Label("armor", canvas);
        upgrade.armorInc = Label("armorInc", canvas);
        upgrade.damage = Label("damage", canvas);
        upgrade.damageInc = Label("damageInc", canvas);
        upgrade.range = Label("range", canvas);
        upgrade.rangeInc = Label("rangeInc", canvas);
        upgrade.cost = Label("cost", canvas);
        upgrade.goUpgrade = Make("goUpgrade", canvas);
        // The upgrade button is a child of goUpgrade, so activating or hiding goUpgrade carries
        // the button with it.
        upgrade.buttonUpgrade = Button("buttonUpgrade", upgrade.goUpgrade.transform);
        upgrade.upgradeSound = Clip("upgrade");
        upgrade.unavailableSound = Clip("unavailable");
        var car = Make("car");
        // Art returns the car object itself, so the Animator sits on the car and is added before
        // the PlayerController on the next line.
        Art(car, 2f, 1f).AddComponent<Animator>();
        upgrade.player = car.AddComponent<PlayerController>();
        // CarLevels is called again here, so this scene gets its own arrays and controllers,
        // separate from the gameplay player's.
        upgrade.player.carLevels = CarLevels();
    }

    /// <summary>
    /// Three car levels with rising cost, shared by the gameplay's player and the upgrade screen.
    /// </summary>
    private static PlayerController.CarLevel[] CarLevels() => new[]
    {
        Car(1f, 10, 5f, 3, 1, false, 0),
        Car(1.25f, 12, 5f, 4, 2, false, 30),
        Car(1.5f, 15, 4f, 5, 3, true, 80),
    };

    /// <summary>
    /// Every call builds a fresh controller. The attack state lasts 0.5 s and fires SpawnSplash
    /// three times, at 0.1, 0.2 and 0.3 s. The up and down states (0.3 s), the bounce states (0.4
    /// s) and mess (0.5 s) each fire StopBounce at their end. Drive and destroy have length 0. In
    /// CarLevels the costs run 0, 30, 80 and lives 3, 4, 5, and only the third level can destroy
    /// rocks.
    /// </summary>
    private static PlayerController.CarLevel Car(float range, int fuel, float perKm, int lives, int damage, bool rocks, int cost) =>
        new PlayerController.CarLevel
        {
            controller = new RuntimeAnimatorController().AddState("drive", 0f)
                .AddState("attack", 0.5f, (0.1f, "SpawnSplash"), (0.2f, "SpawnSplash"), (0.3f, "SpawnSplash"))
                .AddState("up", 0.3f, (0.3f, "StopBounce")).AddState("down", 0.3f, (0.3f, "StopBounce"))
                .AddState("bounceUp", 0.4f, (0.4f, "StopBounce")).AddState("bounceDown", 0.4f, (0.4f, "StopBounce"))
                .AddState("mess", 0.5f, (0.5f, "StopBounce")).AddState("destroy", 0f),
            splashesDistanceKoeff = range,
            fuelCapacity = fuel,
            fuelLitersPerKm = perKm,
            maxLives = lives,
            weaponDamage = damage,
            canDestroyRocks = rocks,
            cost = cost,
        };

    private static void Gameplay()
    {
        Camera();
        // The three lane markers are placed at y = -0.5 - 1.5·i: -0.5, -2 and -3.5 for i = 0, 1,
        // 2, all at x 0.
        for (int i = 0; i < 3; i++)
            Make("lane " + (i + 1), null, 0f, -0.5f - 1.5f * i);
        var prefabs = Prefabs();
        var canvas = Make("UI Canvas");
        // The gameplay canvas is sized to 1280×720.
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1280f, 720f);
        var game = Make("GameplayController").AddComponent<GameplayController>();
        game.gameObject.AddComponent<AudioSource>();
        game.gameObject.AddComponent<DebugWindow>();
        Make("dreamloLeaderBoard").AddComponent<dreamloLeaderBoard>();
        game.playerXPosKoeff = 0.3f;
        game.partOfLeftFuelToDecSpeed = 0.25f;
        // Level 0 is the tutorial entry at the start of game.levels below, and car level 0 is the
        // first entry of CarLevels.
        game.tutorialLevelID = 0;
        game.tutorialCarLevel = 0;
        game.canvas = canvas;
        // Clip's default length gives a 0.5 s clip here.
        game.sndLevelComplete = Clip("level complete");

        // Effects and projectiles.
        var hit = Effect("hit", prefabs, 0.3f);
        // Effect appends DestroyEvent at 0.6 s after the given DisableCircleCollider event at 0.2
        // s. The explosion is then made a damaging projectile with a 0.8 radius. The grenade, the
        // mine and the barrel all share this one template.
        var explosion = Effect("explosion", prefabs, 0.6f, (0.2f, "DisableCircleCollider"));
        explosion.tag = "Projectile";
        explosion.AddComponent<CircleCollider2D>().radius = 0.8f;
        explosion.AddComponent<DamageBringer>().damage = DamageBringer.Type.Physical;
        explosion.GetComponent<DamageBringer>().amount = 1;
        explosion.AddComponent<DisableCollider>();
        explosion.AddComponent<ObjectMove>().isMoving = true;

        // Projectile sets the collider radius to the height, so this 0.8×0.2 arrow has a radius of
        // 0.2.
        var arrow = Projectile("arrow", prefabs, 0.8f, 0.2f);
        var linear = arrow.AddComponent<LinearProjectile>();
        linear.speed = 8f;
        linear.hitEffect = hit;
        linear.hitSound = Clip("hit");

        var spear = Make("spear", prefabs);
        // The spear is tagged "Sticky", and sticky is also set true on its ParabolicProjectile
        // below.
        spear.tag = "Sticky";
        spear.AddComponent<ObjectMove>();
        var parabolic = spear.AddComponent<ParabolicProjectile>();
        parabolic.projectile = Projectile("projectile", spear.transform, 1f, 0.2f);
        // The inner projectile's collider starts disabled; collisionEnableRadius, set to 0.8
        // below, belongs to the same script.
        parabolic.projectile.GetComponent<CircleCollider2D>().enabled = false;
        parabolic.projectile.AddComponent<ParabolicProjectileCollisionResponder>();
        parabolic.shadow = Art(Make("shadow", spear.transform), 1f, 0.2f);
        parabolic.destinationMark = Art(Make("destinationMark", spear.transform), 0.5f, 0.2f);
        parabolic.DoBlinkDestinationMark = true;
        parabolic.speed = 6f;
        parabolic.minimalAirTime = 1f;
        parabolic.collisionEnableRadius = 0.8f;
        parabolic.sticky = true;
        parabolic.hitEffect = hit;
        // The same hit effect serves both hits and misses.
        parabolic.missEffect = hit;
        parabolic.hitSound = Clip("spear");

        var grenade = Make("grenade", prefabs);
        var lob = grenade.AddComponent<ExplodableParabolicProjectile>();
        // Unlike the spear's, the grenade's inner projectile is plain art, with no collider or
        // DamageBringer. explosionPos points at this inner transform, not at the grenade root.
        lob.projectile = Art(Make("projectile", grenade.transform), 0.4f, 0.4f);
        lob.shadow = Art(Make("shadow", grenade.transform), 0.4f, 0.2f);
        lob.destinationMark = Art(Make("destinationMark", grenade.transform), 0.5f, 0.2f);
        lob.explosion = explosion;
        lob.explosionPos = lob.projectile.transform;
        lob.speed = 6f;
        lob.minimalAirTime = 1.2f;
        lob.explodeSound = Clip("boom");

        // The mine's collider matches its 0.6×0.4 sprite. Its ObjectMove is added without isMoving
        // set; the "lie" state has length 0 and fires StartMoving at 0.3 s.
        var mine = Art(Make("mine", prefabs), 0.6f, 0.4f);
        mine.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.4f);
        mine.AddComponent<ObjectMove>();
        Animated(mine, new RuntimeAnimatorController().AddState("lie", 0f, (0.3f, "StartMoving")));
        var still = mine.AddComponent<ExplodableStillProjectile>();
        still.explosion = explosion;
        still.explosionPos = mine.transform;
        still.explodeSound = Clip("boom");

        var shot = Make("shot", prefabs).AddComponent<ShotProjectile>();
        // Enemy shot splashes are tagged "Projectile", while the player's splash below is tagged
        // "Bullet". The shot fires three of them, 0.25 s apart.
        shot.splash = Splash("enemySplash", prefabs, "Projectile");
        shot.amount = 3;
        shot.intervalTick = 0.25f;

        // Bonuses and obstacles.
        game.bonusCoin = Bonus("coin", prefabs, BonusContainer.Type.Coin, 10);
        // Pickup amounts: fuel 3, ammo 15, and coin 10 from the line above.
        game.bonusFuel = Bonus("fuel", prefabs, BonusContainer.Type.Fuel, 3);
        game.bonusAmmo = Bonus("ammo", prefabs, BonusContainer.Type.Ammo, 15);
        var dust = Effect("dust", prefabs, 0.4f);
        // All four obstacles share the dust effect. Only the barrier is double-laned, which makes
        // its sprite and collider 2.5 tall instead of 0.8.
        var oil = Obstruction("oil", prefabs, Obstacle.Type.Oil, false, dust);
        var rock = Obstruction("rock", prefabs, Obstacle.Type.Solid, false, dust);
        var barrier = Obstruction("barrier", prefabs, Obstacle.Type.Solid, true, dust);
        var barrel = Obstruction("barrel", prefabs, Obstacle.Type.Explodable, false, dust);
        // Only the barrel gets an explosion and a bonus list; the other obstacles keep the empty
        // array that Obstruction assigns.
        barrel.GetComponent<Obstacle>().explosion = explosion;
        barrel.GetComponent<Obstacle>().bonuses = new[] { game.bonusCoin, game.bonusFuel, game.bonusAmmo };

        // Enemies: one of each AI type and each projectile kind, a car and a fat car.
        var biker = Enemy("biker", prefabs, BasicEnemyAI.AiType.Chaotic, arrow, 2, false, false);
        // The thrower is the only enemy built with two guns, so its attack state fires two
        // triggers.
        var thrower = Enemy("thrower", prefabs, BasicEnemyAI.AiType.Chaotic, grenade, 2, false, false, true);
        var spearman = Enemy("spearman", prefabs, BasicEnemyAI.AiType.SpearThrower, spear, 2, false, false);
        var bomber = Enemy("bomber", prefabs, BasicEnemyAI.AiType.Miner, mine, 2, false, false);
        var gunner = Enemy("gunner", prefabs, BasicEnemyAI.AiType.Blocker, shot.gameObject, 2, false, false);
        // Car and truck get a null projectile, so their brains have nothing to fire.
        var car = Enemy("car", prefabs, BasicEnemyAI.AiType.Evasion, null, 3, true, false);
        var smoke = car.AddComponent<VehicleDoSmoke>();
        smoke.gibs = Effect("gibs", prefabs, 0.5f);
        smoke.smoke = Effect("smoke", prefabs, 0.5f);
        smoke.fire = Effect("fire", prefabs, 0.5f);
        // Smoke runs from (-0.8, 0.2) to (0.8, 0.5), local to the car.
        smoke.smokeStart = Make("smokeStart", car.transform, -0.8f, 0.2f).transform;
        smoke.smokeEnd = Make("smokeEnd", car.transform, 0.8f, 0.5f).transform;
        var truck = Enemy("truck", prefabs, BasicEnemyAI.AiType.Chaotic, null, 5, true, true);
        // The truck is the fat enemy: its sprite is 3 wide, it has 5 lives, and it is kept from
        // changing lanes.
        truck.GetComponent<BasicEnemyAI>().canChangeLane = false;

        // The player and its world.
        game.level = Background(prefabs, prefabs).gameObject;
        game.road = Art(Make("road", prefabs), 20f, 2f);
        game.player = Art(Make("player", prefabs), 2f, 1f);
        game.player.tag = "Player";
        // The player's 1.8×0.8 collider sits inside its 2×1 sprite.
        game.player.AddComponent<BoxCollider2D>().size = new Vector2(1.8f, 0.8f);
        // The Animator is added without a controller; controllers live in the car levels assigned
        // to the PlayerController below.
        game.player.AddComponent<Animator>();
        game.player.AddComponent<AudioSource>();
        game.player.AddComponent<LivesContainer>();
        var move = game.player.AddComponent<BasicMovement>();
        move.laneChangeSpeed = 4f;
        move.wheels = Make("wheels", game.player.transform, 0f, -0.5f).transform;
        var pc = game.player.AddComponent<PlayerController>();
        pc.splash = Splash("splash", prefabs, "Bullet");
        // Splashes start 1.5 units ahead of the player's centre.
        pc.firstSplashPos = Make("firstSplashPos", game.player.transform, 1.5f, 0f).transform;
        pc.carLevels = CarLevels();
        pc.shootSound = Clip("shoot");
        pc.noAmmoSound = Clip("no ammo");
        pc.dieSound = Clip("die");
        pc.collisionSound = Clip("crash");
        pc.coinSound = Clip("coin");
        pc.powerupSound = Clip("powerup");
        pc.steerSound = Clip("steer");

        // The guide's text and voice bubbles.
        game.messageGirl = Make("Legretha", canvas.transform);
        game.messageGirl.SetActive(false);
        var guide = game.messageGirl.AddComponent<Legretha>();
        guide.messageDuration = 3f;
        guide.messageText = Label("CommonText", game.messageGirl.transform);
        // CommonText and messageText refer to the same "CommonText" object.
        guide.CommonText = guide.messageText.gameObject;
        guide.Tutor1Text = Label("Tutor1Text", game.messageGirl.transform, "Press Up or Down to change lanes.").gameObject;
        guide.Tutor2Text = Label("Tutor2Text", game.messageGirl.transform, "Press Space to fire.").gameObject;
        // Appear lasts 0.5 s; disappear lasts 0.5 s and fires MessageDisableTrigger at its end;
        // shown has length 0.
        Animated(game.messageGirl, new RuntimeAnimatorController().AddState("shown", 0f).AddState("appear", 0.5f)
            .AddState("disappear", 0.5f, (0.5f, "MessageDisableTrigger")));
        game.messageGirlTalk = Make("LegrethaTalk", canvas.transform);
        game.messageGirlTalk.SetActive(false);
        game.messageGirlTalk.AddComponent<AudioSource>();
        // The two speech clips last 1.5 s and 1 s. The talk bubble's appear state fires Speak at
        // 0.4 s, and its disappear state fires SpeechDisableTrigger.
        game.messageGirlTalk.AddComponent<LegrethaTalk>().speech = new[] { Clip("well done", 1.5f), Clip("nice shot", 1f) };
        Animated(game.messageGirlTalk, new RuntimeAnimatorController().AddState("shown", 0f).AddState("appear", 0.4f, (0.4f, "Speak"))
            .AddState("disappear", 0.4f, (0.4f, "SpeechDisableTrigger")));
        // speechChance is set to 0.3.
        game.speechChance = 0.3f;

        // HUD, pause and game over.
        game.hud = Make("hud", canvas.transform);
        var hud = game.hud.transform;
        game.textScore = Label("textScore", hud);
        game.textGears = Label("textGears", hud);
        game.textSpeed = Label("textSpeed", hud);
        game.textAmmo = Label("textAmmo", hud);
        game.arrowSpeed = Make("arrowSpeed", hud).AddComponent<Image>();
        game.arrowFuel = Make("arrowFuel", hud).AddComponent<Image>();
        game.lampFuel = Make("lampFuel", hud).AddComponent<Image>();
        game.barHealth = Make("barHealth", hud).AddComponent<Image>();
        game.lowFuel = Make("lowFuel", hud);
        game.progression = Make("progression", hud);
        game.progression.SetActive(false);
        // The progress car starts 140 units right of its parent, inside the inactive progression
        // group.
        game.progressionCar = Make("progressionCar", game.progression.transform, 140f, 0f).GetComponent<RectTransform>();
        game.cartridge = Make("cartridge", hud).transform;
        // The ammo clip is a template Image kept under the prefab parent.
        game.clip = Make("clip", prefabs);
        game.clip.AddComponent<Image>();
        // The floating score is a Text template whose 1 s "fly" state fires DestroyEvent at 1 s;
        // flyingScoreAnimClip is given the same 1 s length.
        game.flyingScore = Label("flyingScore", prefabs).gameObject;
        game.flyingScore.AddComponent<ObjectDestroy>();
        Animated(game.flyingScore, new RuntimeAnimatorController().AddState("fly", 1f, (1f, "DestroyEvent")));
        game.flyingScoreAnimClip = new AnimationClip { length = 1f };

        game.pause = Make("pause", canvas.transform);
        // The pause panel and its three buttons start inactive.
        game.pause.SetActive(false);
        game.buttonPauseContinue = Button("buttonPauseContinue", game.pause.transform);
        game.buttonPauseRestart = Button("buttonPauseRestart", game.pause.transform);
        game.buttonPauseBack = Button("buttonPauseBack", game.pause.transform);

        game.gameOver = Make("gameOver", canvas.transform);
        // The game-over panel starts inactive, holding both the arcade and story control groups.
        game.gameOver.SetActive(false);
        var over = game.gameOver.transform;
        game.textGOScore = Label("textGOScore", over);
        game.textGOHint = Label("textGOHint", over);
        game.textGOGears = Label("textGOGears", over);
        game.textGOGearsTotal = Label("textGOGearsTotal", over);
        game.buttonGOBack = Button("buttonGOBack", over);
        game.arcadeGOControls = Make("arcadeGOControls", over);
        game.buttonGORestart = Button("buttonGORestart", game.arcadeGOControls.transform);
        game.buttonGOUpgrade = Button("buttonGOUpgrade", game.arcadeGOControls.transform);
        game.storyGOControls = Make("storyGOControls", over);
        game.buttonStoryGoRestart = Button("buttonStoryGoRestart", game.storyGOControls.transform);
        // The story upgrade button sits inside its own wrapper object, objectGOUpgradeStory.
        game.objectGOUpgradeStory = Make("objectGOUpgradeStory", game.storyGOControls.transform);
        game.buttonStoryGoUpgrade = Button("buttonStoryGoUpgrade", game.objectGOUpgradeStory.transform);

        // Levels: 0 the tutorial, 1 to 3 arcade by difficulty, 4 the story chapter.
        var all = new[] { biker, thrower, spearman, bomber, gunner, car, truck };
        // The obstacle order is oil, rock, barrel, barrier, so the warm-up stage, which takes the
        // first three, never spawns a barrier.
        var obstacles = new[] { oil, rock, barrel, barrier };
        var levels = game.transform;
        // The tutorial runs at a start speed of 0.35, so Level gives it a maximum of 0.65, with 30
        // ammo and 10 fuel. Each arcade level raises the speed, enemy count and chance.
        game.levels = new[]
        {
            Level(levels, 0.35f, 30, 10,
                Stage("Steering", "Tutor1", 200, 0, 0, new GameObject[0], 30, new[] { oil }, 0, 0, 40),
                Stage("Shooting", "Tutor2", 200, 1, 100, new[] { car }, 0, new GameObject[0], 20, 0, 20)),
            Arcade(levels, 0.5f, 2, 30, all, obstacles),
            Arcade(levels, 0.55f, 3, 40, all, obstacles),
            Arcade(levels, 0.6f, 4, 50, all, obstacles),
            Level(levels, 0.5f, 60, 10,
                Stage("Ambush", "Clear the road!", 500, 3, 40, new[] { biker, spearman, bomber }, 20, new[] { rock, oil, barrier }, 10, 10, 30),
                Stage("Convoy", "Trucks ahead!", 500, 2, 40, new[] { truck, car, gunner }, 25, obstacles, 10, 10, 25)),
        };
    }

    /// <summary>
    /// For example, Arcade(0.5, 2, 30) gives a warm-up of distance 400 with up to 2 enemies at
    /// chance 30. Its endless stage has distance 0, up to 3 enemies at chance 40, and uses every
    /// enemy and obstacle. Every arcade level starts with 60 ammo and 10 fuel.
    /// </summary>
    private static LevelDescriptor Arcade(Transform parent, float speed, int enemies, int chance, GameObject[] all, GameObject[] obstacles) =>
        Level(parent, speed, 60, 10,
            Stage("Warm-up", "Here they come!", 400, enemies, chance, new[] { all[0], all[5] }, 20, new[] { obstacles[0], obstacles[1], obstacles[2] }, 10, 10, 30),
            Stage("Endless", "Keep going!", 0, enemies + 1, chance + 10, all, 25, obstacles, 10, 10, 25));

    private static LevelDescriptor Level(Transform parent, float speed, int ammo, int fuel, params LevelDescriptor.DifficultyState[] stages)
    {
        // Every level is an object named "level" under the GameplayController's transform.
        var level = Make("level", parent).AddComponent<LevelDescriptor>();
        level.startGameSpeed = speed;
        // The maximum speed is always the start speed plus 0.3, and speed rises by 0.1 per minute.
        level.maximumGameSpeed = speed + 0.3f;
        level.speedIncrementPerMin = 0.1f;
        level.startAmmo = ammo;
        level.startFuelLiters = fuel;
        level.difficultyStates = stages;
        return level;
    }

    /// <summary>
    /// The arguments run distance, maximum enemies, enemy chance, enemy list, obstacle chance,
    /// obstacle list, then ammo, fuel and coin chances. Every stage spawns one enemy at a time and
    /// puts 3 to 5 coins in a row.
    /// </summary>
    private static LevelDescriptor.DifficultyState Stage(string name, string message, int distance, int maxEnemies, int enemyChance,
        GameObject[] enemies, int obstacleChance, GameObject[] obstacles, int ammo, int fuel, int coin) =>
        new LevelDescriptor.DifficultyState
        {
            name = name,
            message = message,
            durationDistance = distance,
            maximumEnemiesCount = maxEnemies,
            spawnAtOnceEnemies = 1,
            enemyProbability = enemyChance,
            enemies = enemies,
            obstacleProbability = obstacleChance,
            obstacles = obstacles,
            ammoProbability = ammo,
            fuelProbability = fuel,
            coinProbability = coin,
            minimumCoinsInRow = 3,
            maximumCoinsInRow = 5,
        };

    private static GameObject Enemy(string name, Transform parent, BasicEnemyAI.AiType ai, GameObject projectile, int lives, bool isCar, bool isFat, bool twoGuns = false)
    {
        // A fat enemy's sprite is 3 wide with a 2.8 collider; the others are 1.6 wide with a 1.4
        // collider, and all are 1 tall with a 0.8 collider.
        var enemy = Art(Make(name, parent), isFat ? 3f : 1.6f, 1f);
        enemy.tag = "Enemy";
        enemy.AddComponent<BoxCollider2D>().size = new Vector2(isFat ? 2.8f : 1.4f, 0.8f);
        // One gun fires OnAttackTrigger at 0.25 s; two guns add OnAttackTrigger2 at 0.35 s, both
        // within the 0.5 s attack state.
        var attack = twoGuns ? new[] { (0.25f, "OnAttackTrigger"), (0.35f, "OnAttackTrigger2") } : new[] { (0.25f, "OnAttackTrigger") };
        // The 0.8 s ollie fires ActivateInvincibilityTrigger at 0.1 s and
        // DeactivateInvincibilityTrigger at 0.7 s. Die fires DestroyEvent at its 0.5 s end.
        Animated(enemy, new RuntimeAnimatorController().AddState("ride", 0f).AddState("attack", 0.5f, attack)
            .AddState("up", 0.3f, (0.3f, "StopBounce")).AddState("down", 0.3f, (0.3f, "StopBounce"))
            .AddState("ollie", 0.8f, (0.1f, "ActivateInvincibilityTrigger"), (0.7f, "DeactivateInvincibilityTrigger"))
            .AddState("die", 0.5f, (0.5f, "DestroyEvent")));
        enemy.AddComponent<AudioSource>();
        enemy.AddComponent<LivesContainer>().maxLives = lives;
        var move = enemy.AddComponent<BasicMovement>();
        move.laneChangeSpeed = 3f;
        move.wheels = Make("wheels", enemy.transform, 0f, -0.5f).transform;
        var brain = enemy.AddComponent<BasicEnemyAI>();
        brain.ai = ai;
        brain.movementSpeed = 3f;
        brain.projectile = projectile;
        // Two guns sit at x -1.2 and 1.2. A single gun sits at -1.2, or at -1.5 for a Miner.
        brain.projectilePos = twoGuns
            ? new[] { Make("gun", enemy.transform, -1.2f, 0.3f).transform, Make("gun2", enemy.transform, 1.2f, 0.3f).transform }
            : new[] { Make("gun", enemy.transform, ai == BasicEnemyAI.AiType.Miner ? -1.5f : -1.2f, 0.3f).transform };
        brain.isCar = isCar;
        brain.isFat = isFat;
        brain.shootSound = Clip("enemy shoot");
        brain.dieSound = Clip("enemy die");
        brain.collisionSound = Clip("enemy crash");
        brain.hitSound = Clip("enemy hit");
        var bonus = enemy.AddComponent<BonusContainer>();
        bonus.type = BonusContainer.Type.Score;
        // The score is 50 per life: the biker gives 100, the car 150 and the truck 250.
        bonus.amount = 50 * lives;
        enemy.AddComponent<ObjectDestroy>();
        return enemy;
    }

    private static GameObject Obstruction(string name, Transform parent, Obstacle.Type type, bool doubleLaned, GameObject particles)
    {
        var go = Art(Make(name, parent), 1f, doubleLaned ? 2.5f : 0.8f);
        go.tag = "Obstacle";
        go.AddComponent<BoxCollider2D>().size = new Vector2(1f, doubleLaned ? 2.5f : 0.8f);
        go.AddComponent<AudioSource>();
        go.AddComponent<ObjectMove>().isMoving = true;
        var obstacle = go.AddComponent<Obstacle>();
        obstacle.type = type;
        obstacle.doubleLaned = doubleLaned;
        obstacle.particles = particles;
        obstacle.bonuses = new GameObject[0];
        // The origin sits 0.3 below the obstacle's centre. bonuses starts empty, and only the
        // barrel's is replaced.
        obstacle.origin = Make("origin", go.transform, 0f, -0.3f).transform;
        obstacle.collisionSound = Clip("thud");
        return go;
    }

    private static GameObject Bonus(string name, Transform parent, BonusContainer.Type type, int amount)
    {
        // Pickups are 0.6 squares, with a collider of the same size, and they move.
        var go = Art(Make(name, parent), 0.6f, 0.6f);
        go.tag = "Bonus";
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
        go.AddComponent<ObjectMove>().isMoving = true;
        var bonus = go.AddComponent<BonusContainer>();
        bonus.type = type;
        bonus.amount = amount;
        return go;
    }

    private static GameObject Projectile(string name, Transform parent, float width, float height)
    {
        var go = Art(Make(name, parent), width, height);
        go.tag = "Projectile";
        // The radius equals the height, not the width.
        go.AddComponent<CircleCollider2D>().radius = height;
        go.AddComponent<DamageBringer>().damage = DamageBringer.Type.Physical;
        go.GetComponent<DamageBringer>().amount = 1;
        return go;
    }

    private static GameObject Splash(string name, Transform parent, string tag)
    {
        // A splash is a 0.4 s Effect with a 1×0.5 collider and 1 physical damage, tagged by the
        // caller.
        var go = Effect(name, parent, 0.4f);
        go.tag = tag;
        go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
        go.AddComponent<DamageBringer>().damage = DamageBringer.Type.Physical;
        go.GetComponent<DamageBringer>().amount = 1;
        return go;
    }

    /// <summary>
    /// A short-lived object whose one animation state removes it at its end.
    /// </summary>
    private static GameObject Effect(string name, Transform parent, float length, params (float, string)[] events)
    {
        var go = Art(Make(name, parent), 1f, 0.5f);
        go.AddComponent<AudioSource>();
        go.AddComponent<ObjectDestroy>();
        // Append adds DestroyEvent at the end time after any given events. With no events,
        // DestroyEvent alone is fired at the end.
        Animated(go, new RuntimeAnimatorController().AddState("play", length, events.Append((length, "DestroyEvent")).ToArray()));
        return go;
    }

    private static BackgroundController Background(Transform parent, Transform prefabs)
    {
        var bg = Make("background", parent).AddComponent<BackgroundController>();
        // The five layers are stacked at y 3, 1.5, 0.5, -2 and -4.6, each 18 wide.
        bg.skyLayer = Art(Make("sky", bg.transform, 0f, 3f), 18f, 4f).GetComponent<SpriteRenderer>();
        bg.farLayer = Art(Make("far", bg.transform, 0f, 1.5f), 18f, 2f).GetComponent<SpriteRenderer>();
        bg.midLayer = Art(Make("mid", bg.transform, 0f, 0.5f), 18f, 2f).GetComponent<SpriteRenderer>();
        bg.roadLayer = Art(Make("roadLayer", bg.transform, 0f, -2f), 18f, 4.5f).GetComponent<SpriteRenderer>();
        bg.frontLayer = Art(Make("front", bg.transform, 0f, -4.6f), 18f, 0.8f).GetComponent<SpriteRenderer>();
        // This Unity object test is false for null, so Menu and Upgrade, which pass null, get no
        // decorations.
        if (prefabs)
        {
            bg.midLayerObjects = new[] { Decoration("tree", prefabs) };
            bg.roadLayerObjects = new[] { Decoration("sign", prefabs) };
            bg.frontLayerObjects = new[] { Decoration("bush", prefabs) };
        }
        return bg;
    }

    private static GameObject Decoration(string name, Transform parent)
    {
        var go = Art(Make(name, parent), 1.5f, 1.5f);
        // Decorations are 1.5 squares with moving ObjectMove components.
        go.AddComponent<ObjectMove>().isMoving = true;
        return go;
    }

    private static void Camera()
    {
        var camera = Make("Main Camera", null, 0f, 0f);
        // Make places objects at z 0; this moves the camera to z -10, behind that plane.
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographicSize = 5f;
    }

    private static Transform Prefabs()
    {
        var prefabs = Make("Prefabs");
        // Deactivating the root keeps every template created under it inactive in the hierarchy.
        // Each call makes a new root.
        prefabs.SetActive(false);
        return prefabs.transform;
    }

    private static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        // The parent is set before localPosition, so x and y are relative to the parent, or world
        // coordinates when the parent is null.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    private static GameObject Art(GameObject go, float width, float height)
    {
        go.AddComponent<SpriteRenderer>().sprite = Blank(width, height);
        return go;
    }

    private static Sprite Blank(float width, float height) =>
        Sprite.Create(new Texture2D((int)(width * 100), (int)(height * 100)), new Rect(0f, 0f, width * 100, height * 100), new Vector2(0.5f, 0.5f), 100f);

    private static Animator Animated(GameObject go, RuntimeAnimatorController controller)
    {
        // Reusing an Animator already on the object avoids adding a second one, as with the
        // upgrade car's.
        var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    private static Text Label(string name, Transform parent, string text = "")
    {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    private static Button Button(string name, Transform parent) => Make(name, parent).AddComponent<Button>();

    /// <summary>
    /// The clip holds seconds×44100 mono samples: 22050 for the default 0.5 s, and 66150 for 1.5 s.
    /// </summary>
    private static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
}
