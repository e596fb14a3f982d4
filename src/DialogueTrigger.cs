/*
 * Holds a Dialogue value set in the inspector; the class has no behavior of its own.
 */
using UnityEngine;

public class DialogueTrigger : MonoBehaviour
{
    public Dialogue dialogue;
}
