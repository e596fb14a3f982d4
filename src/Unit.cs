/*
 * Models a placeable friendly unit that holds weapon stats, a magazine count, health and a list of
 * enemies, and handles its own death. Start finds the objects tagged "CanvasWorld" and "Core" and
 * moves the range image onto the world canvas. Until placement, Update keeps that image hovering
 * over the unit. TakeDamage is the single path to death: it lowers health, refreshes the bar, then
 * notifies the core, plays the death animation, can push the rigidbody, and destroys the unit five
 * seconds later. Damage is ignored while underHealing is set, which holds from Start until
 * SetPlaced(true).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Unit : MonoBehaviour {
    public UnitWeapon unitWeapon;
    public string unitType;
    public bool placed;
    public string unitName;
    public int unitPrice;
    public bool canShootAir;
    private BoxCollider rangeCollider;
    public Transform rangeImg;
    private Transform target;
    public int damage;
    public int bulletSpeed;
    public int magazine;
    public float fireRate;
    /// <summary>
    /// Captured from fireRate in Start, so OrgenalFireRate keeps the starting value after fireRate
    /// is changed elsewhere.
    /// </summary>
    float orgenalFireRate;

    public int maxHealth;
    public float health;
    public Image healthbar;
    private Healthbar healthbarScript;
    private Canvas healthBarCanvas;
    /// <summary>
    /// While true, TakeDamage leaves health unchanged; Start sets it, SetPlaced(true) clears it and
    /// SetUnderHealing can set it either way.
    /// </summary>
    bool underHealing;
    /// <summary>
    /// Latches on the first lethal hit so the death steps run once, even if hits keep arriving
    /// during the five-second destroy delay.
    /// </summary>
    bool dead;

    public GameObject rangeObject;
    public Collider mainCollider;
    public bool applyForce;

    public bool landing;
    public GameObject parachuteGO;

    GameObject unitSoldier;

    Canvas canvas3d;  
    
    private Core core;

    public MedicSoldierController healer;
    public GameObject healEffect;

    /// <summary>
    /// Never created here, so the enemy methods need it assigned before use.
    /// </summary>
    public List<GameObject> enemies;
    public EnemyUnit targetMe;

    public AudioSource audioSource;

    public GameObject killAward;

    Animator anim;

    Rigidbody rb;

    public bool doubleMag;

    public bool canSlow;
    public float slowingSpeed;
    
    void Start(){
        placed = false;
        underHealing = true;     

        canvas3d = GameObject.FindGameObjectWithTag("CanvasWorld").GetComponent<Canvas>();
        // Once reparented, the image no longer follows the unit, so RangeImgPosRot has to place it
        // by hand.
        rangeImg.SetParent(canvas3d.transform);
        core = GameObject.FindGameObjectWithTag("Core").GetComponent<Core>();
        audioSource = GetComponent<AudioSource>();

        // The bar's parent must carry both a Canvas and a Healthbar component, and the canvas
        // stays hidden until damage is taken.
        if(healthbar != null){
            healthBarCanvas = healthbar.transform.parent.GetComponent<Canvas>();
            healthbarScript = healthBarCanvas.GetComponent<Healthbar>();
            healthBarCanvas.enabled = false;
        }

        ResetHealth();

        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();

        mainCollider = GetComponent<Collider>();

        orgenalFireRate = fireRate;
        
    }

    void Update(){
        // After placement the image stays where it was last put.
        if(!placed)
            RangeImgPosRot();
        
        if(Input.GetKeyDown(KeyCode.K)){
            KillThisUnit();
        }  
    
        // Pressing U sets the bar's visibility to the core's health UI flag.
        if(Input.GetKeyDown(KeyCode.U) == true && healthBarCanvas != null)
            healthBarCanvas.enabled = core.healthUIEnable;
    }

    public int Price(){
        return unitPrice;
    }
    public Transform Target(){
        return target;
    }
    public int Damage(){
        return damage;
    }
    public int BulletSpeed(){
        return bulletSpeed;
    }
    public int Magazine(){
        return magazine;
    }
    public float OrgenalFireRate(){
        return orgenalFireRate;
    }

    public void FillMag(int value){

        // For example, FillMag(5) with doubleMag set gives a magazine of 10.
        if(doubleMag)
            magazine = value * 2;
        else
            magazine = value;
    }
    public void SubMag(int value){
        magazine -= value;
    }
    public float FireRate(){
        return fireRate;
    }
    public bool IsPlaced(){
        if(placed)
            return true;
        else
            return false;
    }
    public bool IsDead(){
        return dead;
    }
    public int MaxHealth(){
        return maxHealth;
    }
    public float Health(){
        return health;
    }

    /// <summary>
    /// The heal effect spawns only if the unit still has health left. The unit is then set to full
    /// health and its bar is hidden.
    /// </summary>
    public void ResetHealth(){
        if(health > 0)
            HealEffect();

        health = maxHealth;
        if(healthbar != null){
            healthbar.fillAmount = 1;
            healthBarCanvas.enabled = false;
        }
    }
    public void Heal(int value){
        // Health is a float, so the fill is a true fraction; for example, health 60 with max 100
        // and Heal(30) gives 90 and a fill of 0.9.
        health = Mathf.Min(health + value, maxHealth);
        healthbar.fillAmount = health / maxHealth;

        HealEffect(); 
    }

    void HealEffect(){
        Instantiate(healEffect, transform.position, Quaternion.identity);
    }

    /// <summary>
    /// The range object is activated whether value is true or false.
    /// </summary>
    public void SetPlaced(bool value){
        placed = value;
        if(rangeObject)
            rangeObject.SetActive(true);

        if(value == true)
            underHealing = false;
    }
    public void EnableRangeCollider(bool value){
        if(rangeCollider != null)
            rangeCollider.enabled = value;
    }
    public void EnableRangeImg(bool value){
        if(rangeImg != null)
            rangeImg.gameObject.SetActive(value);
    }
    
    void RangeImgPosRot(){
        // Sits 2.5 units above the unit and 0.1 to its left, and copies only the unit's yaw.
        rangeImg.transform.position = new Vector3(transform.position.x - 0.1f, transform.position.y + 2.5f, transform.position.z);
        rangeImg.transform.eulerAngles = new Vector3(rangeImg.transform.eulerAngles.x, transform.eulerAngles.y, rangeImg.transform.eulerAngles.z);
    }

    public void AddEnemy(GameObject value){
        enemies.Add(value);
    }
    public void RemoveEnemy(GameObject value){
        enemies.Remove(value);
    }
    public void RemoveEnemyAt(int value){
        enemies.RemoveAt(value);
    }
    public int EnemiesCount(){
        return enemies.Count;
    }
    public GameObject GetEnemy(int value){
        // An index past the end returns null instead of throwing.
        return value < enemies.Count ? enemies[value] : null;
    }

    public void TakeDamage(float value, float bulletForce, Vector3 bulletPos){
        
        if(underHealing == false)
            health -= value;     
        
        // The bar is shown only while the core's health UI flag is on, but its fill always follows.
        if(healthbar != null && core.healthUIEnable == true)
            healthBarCanvas.enabled = true;
        if(healthbar != null)
            healthbarScript.UpdateHealthbar(maxHealth, health);

        if(health <= 0 && dead == false){
            dead = true;                  
            core.UnitDead();        
            if(anim)
                anim.SetBool("Dead", true);
            // Removes whichever child is last in the hierarchy, so child order decides what
            // disappears.
            Destroy(transform.GetChild(transform.childCount-1).gameObject);
            Destroy(rangeImg.gameObject);
            // Makes the collider solid so the falling body can collide.
            mainCollider.isTrigger =false;   

            if(applyForce){
                rb.isKinematic = false;
                // The vector is not normalized, so the push grows with distance; a gap of 2 with
                // bulletForce 10 gives a force of 20.
                Vector3 dir = this.transform.position - bulletPos;
                rb.AddForceAtPosition(dir * bulletForce, bulletPos);
            }
            Destroy(this.gameObject, 5);
        }
    }
    public void SetAudioClip(AudioClip value){
        audioSource.clip = value;
    }
    public AudioSource GetAudioSource(){
        return audioSource;
    }

    public void SetHealer(MedicSoldierController value){
        // A null argument keeps the current healer, and RemoveHealer is the way to clear it.
        if(value == null){
            Debug.Log("Healer is null");
            return;
        }
        healer = value;
    }
    public void RemoveHealer(){
        healer = null;
    }
    public MedicSoldierController Healer(){
        return healer;
    }
    
    public void SetUnderHealing(bool value){
        underHealing = value;
    }

    public void SetTargetMe(EnemyUnit e){
        targetMe = e;
    }
    public bool Targeted(){
        // Unity's null check also treats a destroyed EnemyUnit as null here.
        if(targetMe != null)
            return true;
        else
            return false;
    }
    public EnemyUnit TargetMe(){
        return targetMe;
    }

    /// <summary>
    /// Applies zero damage, so the death steps run only if health is already at or below zero.
    /// </summary>
    void KillThisUnit(){
        TakeDamage(0,0,Vector3.zero);
    }
    
}
