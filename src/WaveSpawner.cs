/*
 * Runs waves as a state machine driven from Update. COUNTING shows the countdown, and the first
 * countdown opens the dialogue and waits for EndDialogue. When waveCountDown reaches zero, a
 * SpawnWave coroutine spawns the wave, setting SPAWNING and later WAITING. WAITING holds until
 * EnemyIsAlive reports no enemies; then WaveCompleted pays the award, sets the next countdown and
 * either advances nextWave or moves to FINISH, which shows the win screen and pauses the game.
 * PAUSE holds until BeginSpawning, and STOP shows Game Over once the field is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class WaveSpawner : MonoBehaviour
{
    public enum SpawnState { SPAWNING, WAITING, COUNTING, PAUSE, STOP, FINISH };

    [System.Serializable]
    public class Wave
    {
        public string name;
        public EnemyUnit[] enemies;
        public int[] count;
        public int dropDownNumber;
        public float rate;
        public int waveTime;
        public int waveAward;
    }


    public Wave[] waves;
    public int nextWave = 0;
    float waveTime;
    public GameObject[] arrows;
    public Text waveText;
    private GameObject waveTextWatting;
    public Text waveTextCount;
    public float timeBetweenWaves = 5f;
    public float waveCountDown;
    public float searchCountDown = 10f;
    public Transform[] spawnPoints;
    public SpawnState state = SpawnState.PAUSE;
    int pathCounter = 0;
    private MoneySystem moneySystem;
    private Core core;
    bool last = false;

    private DialogueManager dialogueManager;
    private DialogueTrigger dialogueTrigger;
    private bool inDialogue = false;
    private bool endDialogue;
    private UpgradesManager upgradesManager;

    private AudioSource audioSource;
    public GameObject win;
    public GameObject waveUI;
    


    // Start is called before the first frame update
    void Start()
    {

        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();
        core = GameObject.FindGameObjectWithTag("Core").GetComponent<Core>();
        // The waiting label is taken as the first child of waveText's parent.
        waveTextWatting = waveText.transform.parent.GetChild(0).gameObject;
        
        waveTextWatting.SetActive(false);
        waveText.gameObject.SetActive(false);

        pathCounter = 1;
        // With the PlayerPrefs string Tutorial set to false, the countdown runs at once; any other
        // value waits for BeginSpawning.
        if (PlayerPrefs.GetString("Tutorial") == "false") {
            state = SpawnState.COUNTING;
        } else {
            state = SpawnState.PAUSE;
        }
        
        // Only the first countdown uses timeBetweenWaves; later ones come from each wave's
        // waveTime.
        waveCountDown = timeBetweenWaves;
        searchCountDown = 5f;
        moneySystem = GameObject.FindGameObjectWithTag("Core").GetComponent<MoneySystem>();

        dialogueManager = Object.FindObjectOfType<DialogueManager>();
        dialogueTrigger = Object.FindObjectOfType<DialogueTrigger>();
        inDialogue = false;
        endDialogue = true;

        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if(state == SpawnState.FINISH) {
            if (!EnemyIsAlive() ) {
                Debug.Log("OVER");
                win.SetActive(true);
                core.SetGameToPause(true);
            }
            return;
        }

        if(state == SpawnState.COUNTING) {
            waveTextWatting.SetActive(true);
            waveText.gameObject.SetActive(true);
        }

        if (state == SpawnState.STOP &&  !EnemyIsAlive()) {
            waveText.text = "Game Over!";
            return;
        }

        if (state == SpawnState.WAITING) {
            if(!EnemyIsAlive() ) {
                WaveCompleted();
            } else {
                return;
            }
        }

        // StartCoroutine runs SpawnWave up to its first yield right away, so state is already
        // SPAWNING before this frame ends and the wave is not started twice.
        if (waveCountDown <= 0) {
            if(state != SpawnState.SPAWNING) {
                 waveTextWatting.SetActive(false);
                waveText.gameObject.SetActive(false);
                foreach (GameObject arrow in arrows) {
                   if(arrow.active) {
                        arrow.SetActive(false);
                   }
                }

                // With nextWave 0 and five waves, this shows 1/5.
                waveTextCount.text = (nextWave+1).ToString() + "/" + waves.Length.ToString();

                StartCoroutine(SpawnWave(waves[nextWave]));
               
                audioSource.Play();
                GameObject waveCounter = Instantiate(waveUI);
                waveCounter.transform.GetChild(1).GetComponent<Text>().text = (nextWave + 1).ToString();
                core.waveCounterUI = waveCounter;
            }
        } else {
            if(state != SpawnState.PAUSE)
            {
                // inDialogue is never cleared after Start, so the dialogue opens only before the
                // first countdown; later countdowns tick as long as EndDialogue has been called.
                if (!inDialogue && endDialogue == true)
                {
                    inDialogue = true;
                    endDialogue = false;
                    dialogueManager.StartDialogue(dialogueTrigger.dialogue);
                }
                else if (endDialogue == true)
                {
                    waveCountDown -= Time.deltaTime;
                    foreach (GameObject arrow in arrows) {
                        if(!arrow.active) {
                            arrow.SetActive(true);
                        }
                    }
                    // The cast truncates, so 4.7 seconds left shows as 4.
                    waveText.text = ((int)waveCountDown).ToString();
                }
            }
           
        }

        

        
    }
    public void EndDialogue() {
        endDialogue = true;
    }
    public void BeginSpawning() {
        state = SpawnState.COUNTING;
    }

    void WaveCompleted() {
        //Add Award
        
        if(upgradesManager.upgradesDic["T3I4"] == true) {
            // Upgrade T3I4 adds 5 to the award, and T1I3 below adds 5 seconds to the next
            // countdown.
            moneySystem.Add(waves[nextWave].waveAward + 5);
        } else {
            moneySystem.Add(waves[nextWave].waveAward);
        }
        core.AddPoints();

        state = SpawnState.COUNTING;
        if(upgradesManager.upgradesDic["T1I3"] == true) {
            waveCountDown = waves[nextWave].waveTime + 5;
        } else {
            waveCountDown = waves[nextWave].waveTime;
        }
        

        //Check if the level is complite
        if(nextWave + 1 > waves.Length - 1) {
            // The finished wave is the last one when nextWave equals Length minus 1: with 5 waves,
            // nextWave 4 gives 5 > 4. nextWave stays in range so EnemyIsAlive can still read
            // waves[nextWave], and the 5000 second search timer makes FINISH rely on the real
            // enemy count.
            Debug.Log("NextWave: " + nextWave + ", Waves Lenght: "  + waves.Length);
            state = SpawnState.FINISH;
            searchCountDown = 5000f;
            return;
        }
            
        nextWave++;
        
    }

    /// <summary>
    /// Each call also uses up searchCountDown. When it runs out, this reports no enemies even if
    /// some remain, and resets the timer to the current wave's waveTime.
    /// </summary>
    bool EnemyIsAlive() {
        searchCountDown -= Time.deltaTime;
        if (searchCountDown <= 0f) {
            // With waveTime 30, the next forced report of no enemies comes after 30 seconds of
            // calls.
            searchCountDown = waves[nextWave].waveTime;
            return false;
        }
        if (GameObject.FindGameObjectsWithTag("EnemyUnit").Length == 0) {
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// enemies and count are parallel arrays: count[i] copies of enemies[i] spawn 1/rate seconds
    /// apart (rate 2 gives 0.5 seconds), with 2 extra seconds after each type. The last flag is
    /// raised only for the wave's final enemy.
    /// </summary>
    IEnumerator SpawnWave(Wave _wave) {
        Debug.Log("WAVE: " + _wave.name);
        state = SpawnState.SPAWNING;
        for (int i = 0; i < _wave.enemies.Length; i++) {
            for (int y = 0; y < _wave.count[i]; y++) {
                if(i == _wave.enemies.Length - 1 && y == _wave.count[i] - 1) {
                    last = true;
                }
                SpawnEnemy(_wave.enemies[i], _wave, last);
                last = false;
                yield return new WaitForSeconds(1f / _wave.rate);
            }
            yield return new WaitForSeconds(2f);
        }

        state = SpawnState.WAITING;
    }

    void SpawnEnemy(EnemyUnit _enemy, Wave wave, bool _last) {
        // pathCounter starts at 1, so the first enemy uses spawnPoints[0]; after that it is drawn
        // from 1 to 32, so spawnPoints must hold 32 points.
        Transform _sp = spawnPoints[pathCounter-1];
        EnemyUnit unit = Instantiate(_enemy, _sp.position, Quaternion.identity);
        unit.pathSelecter = pathCounter;
        unit.SetPlaced(true);
        // About 40% of enemies try an air drop while the wave's dropDownNumber lasts, and the
        // final enemy takes one if any remain. Wave is a class, so the decrement changes the
        // stored wave itself.
        if(Random.value > 0.6) {
            if(wave.dropDownNumber > 0) {
                unit.SetAirDrop();
                wave.dropDownNumber -= 1;
            }
        } else {
            if(_last == true && wave.dropDownNumber > 0) {
                last = false;
                unit.SetAirDrop();
                wave.dropDownNumber -= 1;
            }
        }

        pathCounter = Random.Range(1, 33);
    }
}
