/*
 * Runs an upgrade screen that is shown over another scene. On Start it hides that scene's UI
 * Canvas and its cloned objects. It then reads the saved level and gear count from PlayerPrefs and
 * shows the current car stats next to the gains of the next level. UpgradeClick spends gears,
 * saves the new level and plays the feedback animation and sound. DoUpgrade refreshes the player
 * and the texts afterwards. BackClick reactivates the hidden objects, copies the gear count back
 * and unloads the "Upgrade" scene.
 */
using Lexic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using System;

public class UpgradeController : MonoBehaviour
{
    [SerializeField]
    public BackgroundController bg;
    [SerializeField]
    public Button buttonBack;
    [SerializeField]
    public Text totalGears;
    [SerializeField]
    public Text health;
    [SerializeField]
    public Text healthInc;
    [SerializeField]
    public Text fuel;
    [SerializeField]
    public Text fuelInc;
    [SerializeField]
    public Text armor;
    [SerializeField]
    public Text armorInc;
    [SerializeField]
    public Text damage;
    [SerializeField]
    public Text damageInc;
    [SerializeField]
    public Text range;
    [SerializeField]
    public Text rangeInc;
    [SerializeField]
    public Text cost;
    [SerializeField]
    public GameObject goUpgrade;
    [SerializeField]
    public Button buttonUpgrade;
    [SerializeField]
    public AudioClip upgradeSound;
    [SerializeField]
    public AudioClip unavailableSound;
    [SerializeField]
    public PlayerController player;

    /// <summary>
    /// playerLevel indexes player.carLevels and maxLevel is its last index; upgradeCost holds the
    /// price of the level shown as next.
    /// </summary>
    int playerLevel, maxLevel, gears, upgradeCost;
    /// <summary>
    /// Filled by SetActivePrevSceneObjs so that BackClick can reactivate exactly these objects.
    /// </summary>
    private List<GameObject> prevSceneObjs;

    void Awake()
    {
        bg.SetScrollSpeed(0.75f);    
    }

    /// <summary>
    /// Plain texts show the current level; the Inc texts show only positive gains toward level,
    /// otherwise they are empty. For example, maxLives of 3 now and 4 at level gives "30" and
    /// "+10". Health and damage are scaled by 10, range by 100 and truncated to int.
    /// </summary>
    private void SetLevelText(uint level)
    {
        health.text = (player.carLevels[playerLevel].maxLives * 10).ToString();
        int inc = player.carLevels[level].maxLives - player.carLevels[playerLevel].maxLives;
        healthInc.text = inc > 0 ? "+" + (inc * 10).ToString() : "";

        fuel.text = player.carLevels[playerLevel].fuelCapacity.ToString();
        inc = player.carLevels[level].fuelCapacity - player.carLevels[playerLevel].fuelCapacity;
        fuelInc.text = inc > 0 ? "+" + inc.ToString() : "";

        armor.text = player.carLevels[playerLevel].canDestroyRocks ? "Yes" : "No";
        armorInc.text = (!player.carLevels[playerLevel].canDestroyRocks && player.carLevels[level].canDestroyRocks) ? "Yes" : "";

        damage.text = (player.carLevels[playerLevel].weaponDamage * 10).ToString();
        inc = player.carLevels[level].weaponDamage - player.carLevels[playerLevel].weaponDamage;
        damageInc.text = inc > 0 ? "+" + (inc * 10).ToString() : "";

        range.text = ((int)(player.carLevels[playerLevel].splashesDistanceKoeff * 100)).ToString();
        inc = (int)((player.carLevels[level].splashesDistanceKoeff - player.carLevels[playerLevel].splashesDistanceKoeff) * 100);
        rangeInc.text = inc > 0 ? "+" + inc.ToString() : "";

        upgradeCost = player.carLevels[level].cost;
        // When level equals playerLevel the text reads "0", although upgradeCost still takes that
        // level's cost.
        cost.text = playerLevel == level ? "0" : upgradeCost.ToString();
    }

    // Переключает активность видимых объектов ТЕКУЩЕЙ сцены и запоминает их
    private void SetActivePrevSceneObjs(bool active)
    {
        // A new list on each call, so earlier entries are dropped.
        prevSceneObjs = new List<GameObject>();

        // GameObject.Find only sees active objects, so this must run while the canvas is still
        // active.
        GameObject uiCanvas = GameObject.Find("UI Canvas");
        prevSceneObjs.Add(uiCanvas);
        uiCanvas.SetActive(active);

        // Ищем Clone объекты (Clone = созданные не в сцене)
        foreach (GameObject clonedObj in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
            if (clonedObj.name.Contains("(Clone)"))
            {
                prevSceneObjs.Add(clonedObj);
                clonedObj.SetActive(active);
            }
    }

    void Start()
    {
        Cursor.visible = true;

        buttonUpgrade.onClick.AddListener(UpgradeClick);
        buttonBack.onClick.AddListener(BackClick);

        maxLevel = player.carLevels.Length - 1;

        playerLevel = PlayerPrefs.GetInt("PlayerLevel", 0);

        gears = PlayerPrefs.GetInt("Gears", 0);
        totalGears.text = gears.ToString();

        // Applies the saved level to the player before its stats are read.
        player.Setup(null, (uint)playerLevel);

        // At the top level the current level is compared with itself, so every Inc text is empty
        // and the cost shows "0".
        SetLevelText((uint)(playerLevel == maxLevel ? playerLevel : playerLevel + 1));

        if (playerLevel == maxLevel)
            goUpgrade.SetActive(false);

        // Скрываем видимые объекты текущей сцены
        SetActivePrevSceneObjs(false);
    }

    public void DoUpgrade()
    {
        player.Setup(null, (uint)playerLevel);

        SetLevelText((uint)(playerLevel == maxLevel ? playerLevel : playerLevel + 1));
    }

    private void UpgradeClick()
    {
        // A failed check only plays a sound; level and gears stay unchanged.
        if (gears < upgradeCost)
        {
            GetComponent<AudioSource>().PlayOneShot(unavailableSound);
            return;
        }

        playerLevel++;
        PlayerPrefs.SetInt("PlayerLevel", playerLevel);

        gears -= upgradeCost;
        // Preloads the next price, for example the cost of level 3 after reaching level 2. At max
        // level it repeats the max level's cost, but the upgrade object is hidden by then.
        upgradeCost = player.carLevels[Math.Min(playerLevel + 1, maxLevel)].cost;
        PlayerPrefs.SetInt("Gears", gears);
        totalGears.text = gears.ToString();

        PlayerPrefs.Save();

        if (playerLevel == maxLevel)
            goUpgrade.SetActive(false);

        // The stat texts are not refreshed here; DoUpgrade does that.
        GetComponent<Animator>().SetTrigger("Upgrade");
        GetComponent<AudioSource>().PlayOneShot(upgradeSound);

        // Reports the level as the index plus one, along with the gears left after paying.
        Analytics.CustomEvent("Upgrade", new Dictionary<string, object>() { { "level", playerLevel + 1 }, { "gears", gears } });
    }

    private void BackClick()
    {
        // Восстанавливаем скрытые объекты предыдущей сцены
        foreach (GameObject obj in prevSceneObjs)
            obj.SetActive(true);

        // Обновим кол-во шестеренок prefab'а "gears total"
        GameObject totalGears = GameObject.Find("gears total");
        // The object is optional; the update is skipped when it is not found.
        if (totalGears)
        {
            totalGears.transform.Find("text").GetComponent<Text>().text = gears.ToString();
        }

        // Unloading this additive scene returns control to the scene that was hidden.
        SceneManager.UnloadSceneAsync("Upgrade");
    }

    void Update()
    {
        // orthographicSize is half the view height, and the width is the height times the aspect
        // ratio.
        float screenHeight = 2 * Camera.main.orthographicSize;
        bg.Resize(screenHeight * Camera.main.aspect, screenHeight);
    }
}
