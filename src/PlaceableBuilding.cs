using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows white or red and sets placeAble, depending on whether any blocking trigger is currently
/// overlapping.
/// </summary>
public class PlaceableBuilding : MonoBehaviour
{
    private Unit unit;  // Reference to the local unit

    public List<Collider> colliders;    // List off collider entered overlapBox

    public bool placeAble;  // Check if the building can be placed

    public Renderer[] gm;   // Renderers the object

    private void Start()
    {
        unit = GetComponent<Unit>();  // Get the Unit Component
        placeAble = true;           // The building is placeable since spawn
    }

    void Update()
    {
        // Check if the unit collider have no colliders
        if (colliders.Count <= 0)
        {
            Placeable();
        }
        else
        {
            NotPlaceable();
        }
    }

    // The building is placable
    public void Placeable()
    {
        foreach (Renderer renderer in gm)
        {
            // The renderer is missing
            if (renderer == null)
            {
                // A missing renderer clears all tracked overlaps, which makes the building
                // placeable on the next frame.
                colliders.Clear();
            }
            else
            {
                if (renderer != null)
                {
                    renderer.material.color = Color.white;
                    placeAble = true;  // The building can be placed
                }
            }
        }
    }

    // The building is not placable
    public void NotPlaceable()
    {
        foreach (Renderer renderer in gm)
        {
            // The renderer is missing
            if (renderer == null)
            {
                colliders.Clear();
            }
            else
            {
                if (renderer != null)
                {
                    renderer.material.color = Color.red;
                    placeAble = false;  // The building can't be placed
                }
            }
        }
    }

    //Handle the colliders
    private void OnTriggerEnter(Collider other)
    {
        // Check if the collider is "Soldier"
        if (other.tag == "Soldier")
        {
            // Add it to "colliders"
            colliders.Add(other);
        }

        // Bicycle buildings are blocked by units and CanPlaceOn ground; all others are blocked by
        // units and enemy paths. Soldiers block both.
        if (unit.unitType == "Bicycle")
        {
            if (other.tag == "Unit" || other.tag == "CanPlaceOn")
            {
                // Add it to "colliders"
                colliders.Add(other);
            }
        }
        else
        {
            if (other.tag == "Unit" || other.tag == "EnemyPath" || other.tag == "EnemyPathBicycle")
            {
                // Add it to "colliders"
                colliders.Add(other);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Check if the collider is "Soldier"
        if (other.tag == "Soldier")
        {
            // Remove it from "colliders"
            colliders.Remove(other);
        }

        // Exits must use the same tag rules as enters, or the list keeps stale entries and the
        // building stays red.
        if (unit.unitType == "Bicycle")
        {
            if (other.tag == "Unit" || other.tag == "CanPlaceOn")
            {
                // Remove it from "colliders"
                colliders.Remove(other);
            }
        }
        else
        {
            if (other.tag == "Unit" || other.tag == "EnemyPath" || other.tag == "EnemyPathBicycle")
            {
                // Remove it from "colliders"
                colliders.Remove(other);
            }
        }
    }
}
