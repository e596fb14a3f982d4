/*
 * Plays a dialogue one sentence at a time. StartDialogue loads the name, the portrait and the
 * sentences into a queue. Each DisplayNextSentence call types the next sentence one character per
 * frame after a half-second delay. Once the queue is empty, the panel closes and the WaveSpawner
 * is told that the dialogue has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    public Image commanderImageSprite;
    public Text commanderNameText;
    public Text dialogueText;

    private Queue<string> sentences;

    public Animator anim;

    private WaveSpawner spawner;

    // Start is called before the first frame update
    void Start()
    {
        sentences = new Queue<string>();

        // EndDialogue notifies the spawner found here, so one must exist in the scene.
        spawner = FindObjectOfType<WaveSpawner>();
    }

    public void StartDialogue(Dialogue dialogue)
    {

        commanderImageSprite.sprite = dialogue.commanderImage;
        commanderNameText.text = dialogue.commanderName;

        sentences.Clear();

        foreach(string sentence in dialogue.sentences)
        {
            sentences.Enqueue(sentence);
        }

        DisplayNextSentence();
    }

    public void DisplayNextSentence()
    {
        anim.SetBool("IsOpen", true);
        if (sentences.Count == 0)
        {
            EndDialogue();
            return;
        }

        string sentence = sentences.Dequeue();

        // Stopping earlier coroutines means a click during typing starts the next sentence cleanly
        // instead of mixing two.
        StopAllCoroutines();
        StartCoroutine(TypeSentence(sentence));
    }

    IEnumerator TypeSentence(string sentence)
    {
        dialogueText.text = "";
        yield return new WaitForSeconds(0.5f);
        foreach(char letter in sentence.ToCharArray())
        {
            dialogueText.text += letter;
            yield return null;
        }
    }

    void EndDialogue()
    {
        anim.SetBool("IsOpen", false);
        spawner.EndDialogue();
    }
}
