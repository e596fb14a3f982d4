/*
 * Tracks the base's health, the commander points and the paid abilities (barbed wire, paradrop,
 * bomber, Tsar plane and mine), along with pause and game-speed controls. Kills are counted by
 * UnitDead and EnemyDeadCP and turn into points only when AddPoints runs. Spending goes through
 * SubCP, which also refreshes the affordability indicators through CheckAbilityMoney. Paradrop,
 * bomber and mine set placingAbility and mouseFollowIndex; Update then moves a marker to the
 * ground under the cursor and launches the ability on a left click. Cooldowns count down each
 * frame in cooldownTimes and restart from cooldownTimesStatic, a copy taken in Start. While
 * gameIsPause is set, ability calls and speed changes do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CartoonFX;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Windows;

public class Core : MonoBehaviour
{
    /// <summary>
    /// Start sets this equal to coreHealth, so it holds the health the base began with.
    /// </summary>
    public int maxHealth;
    public int coreHealth;
    public Text healthText;
    public Text gameOverText;
    public Image flashImage;
    public GameObject restartButton;
    public Text timeText;
    /// <summary>
    /// PauseGame saves the time scale here and ResumeGame puts it back.
    /// </summary>
    private float timeTemp;

    public Text commanderPointsText;
    /// <summary>
    /// Spendable balance. It grows only through AddPoints, which adds whole values, and shrinks
    /// through SubCP.
    /// </summary>
    private float commanderPoints;
    /// <summary>
    /// Counts UnitDead calls since the last AddPoints; AddPoints pays 100 for each.
    /// </summary>
    private int unitDead;
    /// <summary>
    /// Running total of 30% of each value passed to EnemyDeadCP; AddPoints pays it out and clears
    /// it.
    /// </summary>
    private float enemyDeadCP;
    /// <summary>
    /// Base amount that AddPoints starts from before it adds kills; AddPoints resets it to 0.
    /// </summary>
    public float addAmount;

    /// <summary>
    /// Index 0 is the barbed wire prefab that InstantiateBarbwire spawns.
    /// </summary>
    public GameObject[] commanderObjects;

    /// <summary>
    /// World canvas. Its first child holds the ability markers: child 0 the barbed wire spawn
    /// points, child 1 the paradrop marker and child 2 the bomber marker.
    /// </summary>
    private Transform canvas3d;
    private Transform canvas;
    public GameObject[] uiElements;

    /// <summary>
    /// Layers that the placement raycast in Update can hit.
    /// </summary>
    public LayerMask layerMaskGorund;
    private bool placingAbility;
    public LandingUnit lp;
    public TsarPlane tsarPlane;
    public BomberPlane bomberPlane;
    public Mine mine; Mine mineHolder;
    /// <summary>
    /// Paradrop, bomber and mine save their price here when placement begins; it is charged only
    /// when a left click confirms the placement.
    /// </summary>
    private float commanderPrice;
    /// <summary>
    /// Barbwire saves its price here and InstantiateBarbwire charges it.
    /// </summary>
    private float barbwirePrice;
    /// <summary>
    /// Selects what follows the mouse while placingAbility is true: 0 is a mine, 1 is the paradrop
    /// marker and 2 is the bomber marker, the last two being children of the world canvas.
    /// </summary>
    private int mouseFollowIndex;

    private GameObject pauseMenu;

    /// <summary>
    /// Parallel to cooldownTimes; each image's fill shows the fraction of its slot's cooldown still
    /// left.
    /// </summary>
    public Image[] cooldownImages;
    /// <summary>
    /// Seconds left for each ability slot; a slot is ready at zero or below. Paradrop and Tsar
    /// share slot 0, the bomber uses slot 2, the barbed wire slot 3, and Mine checks slot 1.
    /// </summary>
    public float[] cooldownTimes;
    /// <summary>
    /// Full length of each cooldown, copied from cooldownTimes in Start and used to restart a slot.
    /// </summary>
    public float[] cooldownTimesStatic;

    /// <summary>
    /// Parallel to abilityGreenPoints, which must have at least as many entries; CheckAbilityMoney
    /// compares the balance with each price.
    /// </summary>
    public int[] abilitiesPrices;
    public Image[] abilityGreenPoints;
    private MoneySystem moneySystem;

    public Animator commanderAnim,carAnim;
    /// <summary>
    /// Fourth-last child of the screen canvas; CoreDamage shows it briefly.
    /// </summary>
    private Image blinkingImage;

    private CanvasManager canvasManager;

    /// <summary>
    /// Each U press flips this flag; Core itself only writes it.
    /// </summary>
    public bool healthUIEnable;

    /// <summary>
    /// PauseGame and game over set this; while it is true, ability calls return at once and the
    /// speed buttons do nothing.
    /// </summary>
    private bool gameIsPause;

    /// <summary>
    /// Optional. Its first two children carry Text components that are hidden while the game is
    /// paused.
    /// </summary>
    public GameObject waveCounterUI;
    
    // Start is called before the first frame update
    void Start()
    {
        // The Escape check in Update needs this, because it opens the pause menu only when no
        // canvas is equipped.
        canvasManager = GameObject.FindGameObjectWithTag("CanvasManager").GetComponent<CanvasManager>();
        healthText.text = coreHealth.ToString();
        commanderPoints = 0;

        // Runs before any points are earned, so every indicator starts from a balance of 0.
        CheckAbilityMoney();

        //Find the world canvas and the screen canvas
        canvas3d = GameObject.FindGameObjectWithTag("CanvasWorld").transform;
        canvas = GameObject.FindGameObjectWithTag("Canvas").transform;
        // The pause menu is found by its position, as the thirteenth child of the screen canvas.
        pauseMenu = canvas.GetChild(12).gameObject;

        // Five slots are allocated no matter what, so cooldownTimes may have at most five entries;
        // the copy keeps the full durations while cooldownTimes counts down.
        cooldownTimesStatic = new float[5];
        for (int x = 0; x <= cooldownTimes.Length -1; x++)
        {
            cooldownTimesStatic[x] = cooldownTimes[x];
        }

        maxHealth = coreHealth;
        blinkingImage = canvas.GetChild(canvas.childCount - 4).GetComponent<Image>();

        moneySystem = GetComponent<MoneySystem>();

        // Both branches end at 1.5x: a scale of 0 plus 1.5, or a scale of 1 plus 0.5.
        if (Time.timeScale == 0)
        {
            SpeedUpTime(1.5f);
        }
        else
        {
            SpeedUpTime(0.5f);
        }

        // Sets the global listener volume, which affects all audio.
        AudioListener.volume = 0.5f;

        healthUIEnable = true;
        
    }

    // Update is called once per frame
    void Update() {

        // Hides the wave counter whenever the pause flag is set, and game over sets it too.
        if (waveCounterUI != null)
        {
            if (GetGameStatus())
            {
                waveCounterUI.transform.GetChild(0).GetComponent<Text>().enabled = false;
                waveCounterUI.transform.GetChild(1).GetComponent<Text>().enabled = false;
            }
            else
            {
                waveCounterUI.transform.GetChild(0).GetComponent<Text>().enabled = true;
                waveCounterUI.transform.GetChild(1).GetComponent<Text>().enabled = true;
            }
        }

        // U flips this flag here and, further down, the UI elements as well, unless Escape is
        // handled in the same frame.
        if (Input.GetKeyDown(KeyCode.U))
        {
            if (healthUIEnable)
            {
                healthUIEnable = false;
            }
            else
            {
                healthUIEnable = true;
            }
        }

        // M and N add or remove 50 points directly. M also folds in every kill not yet paid,
        // because AddPoints includes them.
        if (Input.GetKeyDown(KeyCode.M))
        {
            addAmount = 50;
            AddPoints();
        }
        if (Input.GetKeyDown(KeyCode.N))
        {
            StartCoroutine(SubCP(50));
        }

        AbilitiesCooldown();

        // Escape is ignored while CanvasManager lists any equipped canvas; a time scale above 0.1
        // counts as running.
        if (Input.GetKeyDown(KeyCode.Escape) && canvasManager.equipedCanvass.Count <= 0)
        {
            if (Time.timeScale > 0.1f)
            {
                PauseGame();
            }
            else
            {
                ResumeGame();
            }
        }
        else if (Input.GetKeyDown(KeyCode.U))
        {

            // The active state of the first element decides whether all elements are hidden or all
            // are shown.
            if (uiElements[0].active)
            {
                DisableUI();
            }
            else
            {
                EnableUI();
            }
            
        }


        // Runs every frame while health is at or below zero; setting the pause flag also blocks
        // abilities and speed changes.
        if (coreHealth <= 0)
        {
            gameOverText.text = "GameOver!";
            flashImage.enabled = false;
            Time.timeScale = 0f;
            restartButton.SetActive(true);

            SetGameToPause(true);
        }

        // During placement the marker follows the ground under the cursor. CanPlaceOn surfaces
        // accept the paradrop, which shows white there, while mine and bomber markers turn red.
        // Enemy path surfaces reverse this: they accept the mine and the bomber and show the
        // paradrop in red.
        if (placingAbility)
        {

            GameObject holder = null;

            if (mouseFollowIndex == 0)  
                holder = mineHolder.gameObject;
            else
                holder = canvas3d.GetChild(0).GetChild(mouseFollowIndex).gameObject;
                
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only colliders on layerMaskGorund within 1000 units count; off them the marker stays
            // put and clicks do nothing.
            if (Physics.Raycast(ray, out hit, 1000f, layerMaskGorund))
            {
                if (hit.collider != null)
                {

                    if (hit.collider.tag == "CanPlaceOn" )
                    {
                        if (mouseFollowIndex == 1)
                        {
                            for (int x = holder.transform.childCount, y = 0; y <= x - 1; y++)
                            {
                                if (holder.transform.GetChild(y).GetComponent<Image>() != null)
                                {
                                    holder.transform.GetChild(y).GetComponent<Image>().color = UnityEngine.Color.white;
                                }
                            }

                            if (Input.GetMouseButtonDown(0))
                            {
                                holder.SetActive(false);
                                placingAbility = false;

                                if (mouseFollowIndex == 1)
                                { 
                                    // The marker's first child gives the first drop point and
                                    // another child gives the last; LandingUnit receives both.
                                    StartAirDrop(holder.transform.GetChild(0).position, holder.transform.GetChild(1).position);
                                }
                                else if (mouseFollowIndex == 2)
                                {
                                    Debug.Log("R "+ holder.transform.rotation.y);
                                    // This reads the quaternion's y component, not an angle. A yaw
                                    // of 90 degrees gives about 0.707, so the plane flies from
                                    // child 0 to child 2; a yaw of 0 gives 0, so it flies the
                                    // other way.
                                    if (holder.transform.rotation.y >= 0.7)
                                    {
                                        StartAirBomber(holder.transform.GetChild(0).position, holder.transform.GetChild(2).position);
                                    }
                                    else if (holder.transform.rotation.y == 0)
                                    {
                                        StartAirBomber(holder.transform.GetChild(2).position, holder.transform.GetChild(0).position);
                                    }
                                   
                                }
                                else if (mouseFollowIndex == 0)
                                {
                                    Debug.Log("Place Mine");
                                    holder.SetActive(true);
                                    holder.GetComponent<Mine>().placed = true;
                                    cooldownTimes[2] = cooldownTimesStatic[2];
                                }

                                // Charged only now, using the price saved when placement began.
                                StartCoroutine(SubCP(commanderPrice));
                            }
                        }
                        else if (mouseFollowIndex == 0)
                        {
                            holder.GetComponent<Renderer>().material.color = UnityEngine.Color.red;

                        }
                        else
                        {
                            for (int x = holder.transform.childCount, y = 0; y <= x - 1; y++)
                            {
                                if (holder.transform.GetChild(y).GetComponent<Image>() != null)
                                {
                                    holder.transform.GetChild(y).GetComponent<Image>().color = UnityEngine.Color.red;
                                }
                            }
                        }
                        
                        
                        // The marker snaps to the hit point every frame, so it tracks the cursor
                        // across the surface.
                        holder.transform.position = hit.point;

                        // R switches the marker between 0 and 90 degrees of yaw, the two
                        // orientations the bomber launch checks.
                        if (Input.GetKeyDown(KeyCode.R)) 
                        {
                            if (holder.transform.eulerAngles.y == 90f)
                            {
                                holder.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                            }
                            else
                            {
                                holder.transform.eulerAngles = new Vector3(0f, 90f, 0f);
                            }
                            
                        }
                    }
                    else if (hit.collider.tag == "EnemyPath" || hit.collider.tag == "EnemyPathBicycle")
                    {
                        // A paradrop cannot be aimed at an enemy path; here the marker stays red
                        // and clicks are ignored.
                        if (mouseFollowIndex == 1)
                        {
                            Debug.Log("Cant Build On this Place");
                            int z = holder.transform.childCount;
                            Debug.Log("Childs number is: " + z);
                            for (int x = 0; x <= z - 1; x++)
                            {
                                if (holder.transform.GetChild(x).GetComponent<Image>() != null)
                                {
                                    holder.transform.GetChild(x).GetComponent<Image>().color = UnityEngine.Color.red;
                                }
                            }
                        }
                        else
                        {

                            if (mouseFollowIndex == 0)
                            {
                                holder.GetComponent<Renderer>().material.color = UnityEngine.Color.white;

                            }
                            else
                            {
                                for (int x = holder.transform.childCount, y = 0; y <= x - 1; y++)
                                {
                                    if (holder.transform.GetChild(y).GetComponent<Image>() != null)
                                    {
                                        holder.transform.GetChild(y).GetComponent<Image>().color = UnityEngine.Color.white;
                                    }
                                }
                            }


                            

                            if (Input.GetMouseButtonDown(0))
                            {
                                holder.SetActive(false);
                                placingAbility = false;

                                if (mouseFollowIndex == 1)
                                {
                                    StartAirDrop(holder.transform.GetChild(0).position, holder.transform.GetChild(3).position);
                                }
                                else if (mouseFollowIndex == 2)
                                {
                                    if (holder.transform.rotation.y >= 0.7)
                                    {
                                        StartAirBomber(holder.transform.GetChild(0).position, holder.transform.GetChild(2).position);
                                    }
                                    else if (holder.transform.rotation.y == 0f)
                                    {
                                        StartAirBomber(holder.transform.GetChild(2).position, holder.transform.GetChild(0).position);
                                    }

                                }
                                else if (mouseFollowIndex == 0)
                                {
                                    // Marking the mine as placed keeps the next Mine call from
                                    // destroying it as an unconfirmed marker.
                                    holder.SetActive(true);
                                    holder.GetComponent<Mine>().placed = true;
                                    cooldownTimes[1] = cooldownTimesStatic[1];
                                }

                                

                                StartCoroutine(SubCP(commanderPrice));
                            }
                        }


                        holder.transform.position = hit.point;

                        if (Input.GetKeyDown(KeyCode.R))
                        {
                            if (holder.transform.eulerAngles.y == 90f)
                            {
                                holder.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                            }
                            else
                            {
                                holder.transform.eulerAngles = new Vector3(0f, 90f, 0f);
                            }

                        }

                    }
                    
                }
            }

            // Right click cancels placement without spending points. A mine already spawned as a
            // marker stays in the scene, inactive, until the next Mine call replaces it.
            if (Input.GetMouseButtonDown(1))
            {
                holder.SetActive(false);
                placingAbility = false;
            }


        }
        
    }

    /// <summary>
    /// Has an effect only when run through StartCoroutine. It lowers health and plays the hit
    /// reaction; Update detects game over, not this method. The 0.001 second wait ends the flash
    /// after about one frame.
    /// </summary>
    public IEnumerator CoreDamage(int value)
    {
        coreHealth -= value;

        healthText.text = coreHealth.ToString();

        commanderAnim.SetBool("CallParachute", false);
        carAnim.SetBool("Shoot", true);
        commanderAnim.SetBool("Panic", true);

        blinkingImage.enabled = true;

        yield return new WaitForSeconds(0.001f);
        carAnim.SetBool("Shoot", false);
        commanderAnim.SetBool("Panic", false);
        blinkingImage.enabled = false;
           
    }

    public void ReloadLevel()
    {
       
        PlayerPrefs.SetString("Tutorial", "false");
        
        
        Scene scene = SceneManager.GetActiveScene();
        // Game over leaves the time scale at 0, so it is reset to 1 before loading; Start then
        // raises it to 1.5.
        Time.timeScale = 1;
        SceneManager.LoadScene(scene.name);

    }

    /// <summary>
    /// Drops any speed-up back to normal; at 1x or slower, or while paused, it changes nothing.
    /// </summary>
    public void StartGame()
    {
        if (!gameIsPause)
        {
            if (Time.timeScale > 1f)
            {
                Time.timeScale = 1f;
                timeText.text = "X1";
            }
        }

    }
    /// <summary>
    /// Each step adds to the current scale and wraps around: from 1.5, adding 0.5 gives 2, then
    /// 2.5, then 3, which is above 2.5 and becomes 1. The label shows the result, e.g. "X2.5".
    /// </summary>
    public void SpeedUpTime(float value)
    {
        if (!gameIsPause)
        {
            Time.timeScale += value;
            if (Time.timeScale > 2.5f)
            {
                Time.timeScale = 1f;
            }
            timeText.text = "X" + Time.timeScale;
        }

    }

    /// <summary>
    /// Converts the kills since the last call into points, then clears addAmount and the kill
    /// totals. Example: 50 + 2 units × 100 + 30 enemy points = 280, which is not reduced; a total
    /// of 1200 gives 480.
    /// </summary>
    public void AddPoints()
    {

        if (unitDead > 0)
        {
            addAmount += unitDead*100;
        }
        if (enemyDeadCP > 0)
        {
            addAmount += enemyDeadCP;
        }

        // The tiers compare the whole total, so the result jumps at each edge: 1000 becomes 1000 ×
        // 0.7 = 700, while 1001 gives 400.4.
        if (addAmount > 2000)
        {
            addAmount *= 0.2f;
        }
        else if (addAmount > 1000)
        {
            addAmount *= 0.4f;
        }
        else if (addAmount > 500)
        {
            addAmount *= 0.7f;
        }

        // The cast drops the fraction, so 400.4 adds 400.
        commanderPoints += (int)addAmount;
        addAmount = 0;
        unitDead = 0;
        enemyDeadCP = 0;
        commanderPointsText.text = commanderPoints.ToString();
        CheckAbilityMoney();
        
    }

    public float CommanderPoints()
    {
        return commanderPoints;
    }

    public void UnitDead()
    {
        unitDead += 1;
    }

    /// <summary>
    /// Only 30% of the value is banked, e.g. 100 adds 30, and it reaches the balance at the next
    /// AddPoints.
    /// </summary>
    public void EnemyDeadCP(float value)
    {
        enemyDeadCP += value * .3f;
    }
    
    //Abilities
    public void Barbwire(int price)
    {

        if (GetGameStatus())
        {
            return;
        }

        // Only opens the spawn-point panel; the price is saved here and charged when
        // InstantiateBarbwire picks a point.
        if (commanderPoints >= price && cooldownTimes[3] <= 0)
        {
            canvas3d.GetChild(0).GetChild(0).gameObject.SetActive(true);
            barbwirePrice = price;
        }
    }

    public void InstantiateBarbwire(int value)
    {

        // value is the index of a spawn point under the barbed wire panel.
        Transform spawnPos = canvas3d.GetChild(0).GetChild(0).GetChild(value);

        Debug.Log(spawnPos.localEulerAngles);
        // The wire takes the spawn point's yaw and roll but not its pitch.
        Instantiate(commanderObjects[0],spawnPos.position, Quaternion.Euler(0f,spawnPos.localEulerAngles.y, spawnPos.localEulerAngles.z));
        // Hiding the point's image marks that spot as used on the panel.
        spawnPos.GetComponent<Image>().enabled = false;

        canvas3d.GetChild(0).GetChild(0).gameObject.SetActive(false);

        StartCoroutine(SubCP(barbwirePrice));
        // The charge and the cooldown start only once a point is chosen.
        cooldownTimes[3] = cooldownTimesStatic[3];

        
    }



    public void AirDrop(int price)
    {

        if (GetGameStatus())
        {
            return;
        }

        Debug.Log("Droping");

        // Opens the paradrop marker and starts placement; nothing is charged until Update sees the
        // confirming click.
        if (commanderPoints >= price && cooldownTimes[0] <= 0)
        {
            this.canvas3d.GetChild(0).GetChild(1).gameObject.SetActive(true);

            mouseFollowIndex = 1;
            placingAbility = true;

            commanderPrice = price;
 
        }

    }

    private void StartAirDrop(Vector3 start, Vector3 end)
    {
        // Every plane spawns at the object tagged LandingProjector, which must exist in the scene.
        LandingUnit tempLanding = Instantiate(lp, GameObject.FindGameObjectWithTag("LandingProjector").transform.position,Quaternion.identity);

        tempLanding.dropPosition = start;
        tempLanding.unitCount = 2;
        tempLanding.lastDrop = end;

        cooldownTimes[0] = cooldownTimesStatic[0];

    }

    public void Tsar(float price)
    {
        if (GetGameStatus())
        {
            return;
        }

        // It uses the paradrop's cooldown slot 0.
        if (commanderPoints >= price && cooldownTimes[0] <= 0)
        {
            // Unlike the placed abilities, the Tsar plane launches and is charged at once, with no
            // marker.
            Instantiate(tsarPlane, GameObject.FindGameObjectWithTag("LandingProjector").transform.position, Quaternion.identity);

            StartCoroutine(SubCP(price));

            cooldownTimes[0] = cooldownTimesStatic[0];

        }


    }

    public void AirBomber(int price)
    {
        if (GetGameStatus())
        {
            return;
        }

        // Works like AirDrop, but with the bomber marker and cooldown slot 2.
        if (commanderPoints >= price && cooldownTimes[2] <= 0)
        {
            this.canvas3d.GetChild(0).GetChild(2).gameObject.SetActive(true);
            mouseFollowIndex = 2;
            placingAbility = true;

            commanderPrice = price;
        }

    }

    private void StartAirBomber(Vector3 start, Vector3 end)
    {
        BomberPlane bomber = Instantiate(bomberPlane, GameObject.FindGameObjectWithTag("LandingProjector").transform.position, Quaternion.identity);

        bomber.dropPosition = start;
        bomber.lastDrop = end;
        bomber.unitCount = 3;
        

        cooldownTimes[2] = cooldownTimesStatic[2];

    }

    public void Mine(int price)
    {
        if (GetGameStatus())
        {
            return;
        }

        if (commanderPoints >= price && cooldownTimes[1] <= 0)
        {
            // Only one unconfirmed mine may exist: an earlier marker that was never placed is
            // destroyed before a new one spawns.
            if (mineHolder != null && !mineHolder.placed)
                Destroy(mineHolder.gameObject);
            // The new mine itself serves as the marker that follows the cursor.
            mineHolder = Instantiate(mine, GameObject.FindGameObjectWithTag("LandingProjector").transform.position, Quaternion.Euler(new Vector3(-90,0,0)));

            mouseFollowIndex = 0;
            placingAbility = true;

            commanderPrice = price;
        }
    }

    private void PlaceMine()
    {
        
    }

    /// <summary>
    /// The subtraction, the indicator refresh and the label update run as soon as StartCoroutine is
    /// called, before the first yield. Only the animation reset waits one second of scaled time, so
    /// it stalls while the game is paused.
    /// </summary>
    private IEnumerator SubCP(float value)
    {
        commanderPoints -= value;
        CheckAbilityMoney();
        commanderPointsText.text = commanderPoints.ToString();
        commanderAnim.SetBool("CallParachute", true);
        yield return new WaitForSeconds(1f);
        commanderAnim.SetBool("CallParachute", false);


    }


    public void PauseGame()
    {
        // Saving the current scale lets ResumeGame return to the chosen speed, e.g. 2x.
        timeTemp = Time.timeScale;
        Time.timeScale = 0f;
        pauseMenu.SetActive(true);
        gameIsPause = true;

    }

    public void ResumeGame()
    {
        Time.timeScale = timeTemp;
        pauseMenu.SetActive(false);
        gameIsPause = false;
    }

    /// <summary>
    /// Sets only the flag; unlike PauseGame, it leaves the time scale and the pause menu alone.
    /// </summary>
    public void SetGameToPause(bool b)
    {
        gameIsPause = b;
    }
    public bool GetGameStatus()
    {
        return gameIsPause;
    }

    public void ExitApplication()
    {
        Application.Quit();
    }


    /// <summary>
    /// Only slots still above zero count down, so a finished slot stops at a small negative value
    /// until it is reset. The fill is remaining time over full time, e.g. 5 of 10 seconds gives
    /// 0.5. cooldownImages needs one entry for each slot.
    /// </summary>
    private void AbilitiesCooldown()
    {
        for (int x = 0; x <= cooldownTimes.Length - 1; x++)
        {
            if (cooldownTimes[x] > 0)
            {
                cooldownTimes[x] -= Time.deltaTime;
                cooldownImages[x].fillAmount = cooldownTimes[x] / cooldownTimesStatic[x];
            }
        }
    }

    private void DisableUI()
    {
        foreach (var obj in uiElements)
        {
            obj.SetActive(false);
        }
    }

    private void EnableUI()
    {
        foreach (var obj in uiElements)
        {
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Change is cleared for every point first and set true only when a color actually flips, so
    /// the animator sees it only on a change. For example, reaching 300 points with a 200 price
    /// turns red to green and sets Change; a later call with the same color leaves it false.
    /// </summary>
    public void CheckAbilityMoney()
    {
        for(int x = 0; x < abilitiesPrices.Length; x++)
        {
            Animator anim = abilityGreenPoints[x].GetComponent<Animator>();
            anim.SetBool("Change", false);

            if (commanderPoints >= abilitiesPrices[x])
            {
                if(abilityGreenPoints[x].color != Color.green)
                {
                    abilityGreenPoints[x].color = Color.green;
                    anim.SetBool("Change", true);
                }
                
            }
            else
            {
                if(abilityGreenPoints[x].color != Color.red)
                {
                    abilityGreenPoints[x].color = Color.red;
                    anim.SetBool("Change", true);
                }
                
            }
        }
    }

}
