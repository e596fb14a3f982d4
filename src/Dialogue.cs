/*
 * Serializable data pairing a commander's name and portrait with dialogue sentences.
 */
using UnityEngine;

[System.Serializable]
public class Dialogue
{
    public string commanderName;

    public Sprite commanderImage;

    /// <summary>
    /// Each sentence gets a 3-to-10-line text box in the Inspector.
    /// </summary>
    [TextArea(3, 10)]
    public string[] sentences;
}
