using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Spawns one medic when placed and keeps the list of wounded units in range while that medic is
/// home.
/// </summary>
public class MedicTentController : MonoBehaviour
{
    public MedicSoldierController medicSoldier;    // Reference to the instatiated medic
    private bool haveSoldier;   // Check if the tent has a medic.
    private float distance;     // The current distance to the medic.

    public float searchRate = 0.2f;

    public SphereCollider range;            // The range the tent search injured Units

    private float searchingElapsedTime;
    private Unit unit;                      // Current Unit fort the range
    public List<Unit> woundedUnits;         // List of all injured Units

    // Upgrades
    private UpgradesManager upgradesManager;

    private bool T2I3;
    private bool T3I1;

    private void Start()
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradesManager").GetComponent<UpgradesManager>();

        unit = GetComponent<Unit>(); // Get the Unit Component
        haveSoldier = false;    // Have no Soldier
    }

    void Update()
    {
        // Every left click starts an upgrade check. Each passive effect plays once, when its
        // upgrade is first seen as owned.
        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(PassiveTrigger());
        }

        // Check if it's placed
        if (unit.IsPlaced() && !haveSoldier)
        {
            // Instatiate a medic.
            medicSoldier = Instantiate(medicSoldier, new Vector3(transform.position.x + 6, transform.position.y, transform.position.z), Quaternion.identity);

            medicSoldier.SetMyTent(this);   // This is the new SoldierMedic Tent
            haveSoldier = true;             // We now have a soldierMedic
        }

        // Injured Soldiers
        if (woundedUnits.Count <= 0)
        {
            NearTent();
        }
    }

    IEnumerator PassiveTrigger()
    {
        yield return new WaitForSeconds(0.2f);

        // The else means T3I1's effect waits until a later click, once T2I3's has already fired.
        if (upgradesManager.upgradesDic["T2I3"] && !T2I3)
        {
            Debug.Log("PASSIVE FOR M1");
            T2I3 = true;
            upgradesManager.InstantiateEffect(transform.position);
        }
        else
        {
            if (upgradesManager.upgradesDic["T3I1"] && !T3I1)
            {
                Debug.Log("PASSIVE FOR M1");
                T3I1 = true;
                upgradesManager.InstantiateEffect(transform.position);
            }

        }
    }

    public void GetAllWoundedSoldier()
    {
        woundedUnits.Clear();

        float searchRadius = 0;

        // The T3I1 upgrade triples the search radius, so radius 5 becomes 15.
        if (upgradesManager.upgradesDic["T3I1"])
        {
            searchRadius = range.radius * 3;
        }
        else
        {
            searchRadius = range.radius;
        }

        // Use the SphereOverlap function to register all the targets that come in contact with the sphere
        foreach (Collider target in Physics.OverlapSphere(transform.position, searchRadius))
        {
            // If the target's tag is equal to "Unit", then add it to all the unit list
            if (target.tag == "Unit")
            {
                Unit u = target.GetComponent<Unit>(); // Get the Unit script

                // Only units below full health with no healer are listed. The distance check
                // repeats the sphere radius against the unit's centre.
                if (u.Health() < u.MaxHealth() && !woundedUnits.Contains(u) && !u.Healer() && Vector3.Distance(transform.position, target.transform.position) <= searchRadius)
                {
                    woundedUnits.Add(u);
                }
            }
        }
    }

    public void NearTent()
    {
        distance = Vector3.Distance(transform.position, medicSoldier.transform.position);

        if (distance < 3.5f)
        {
            searchingElapsedTime += Time.deltaTime;

            if (searchingElapsedTime >= searchRate)
            {
                searchingElapsedTime = 0;

                // Search all the near units
                GetAllWoundedSoldier();
            }
        }
    }

    // Return a Wounded Unit in the list
    public Unit GetWoundedUnit()
    {
        if (woundedUnits.Count > 0)
        {
            // A destroyed entry at the front is dropped and null is returned for this call, so the
            // medic heads home for a frame.
            if (woundedUnits[0] == null)
            {
                woundedUnits.RemoveAt(0);
            }
            else
            {
                // Check all the units find the unit that has less health than the others
                Unit u = woundedUnits[0];

                foreach (Unit unit in woundedUnits)
                {
                    if (unit != null && unit.Health() < u.Health())
                    {
                        u = unit;
                    }
                }

                // Return that unit
                return u;
            }
        }

        return null;
    }

    // Remove a Unit from the list
    public void RemoveWoundedUnit(Unit unit)
    {
        woundedUnits.Remove(unit);
    }
}
