/*
 * Shows lines of dialogue on a talk panel and clears and closes it again, handing control back to
 * the player through GameManager. SetDialogueText is a coroutine, so callers yield it and each
 * line stays on screen long enough to read before the next one.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class DialogueSystem : MonoBehaviour
{
    [HideInInspector] public string Monster;
    [HideInInspector] public string Liza;
    [HideInInspector] public string Maria;
    [HideInInspector] public string Matvey;

    [SerializeField] private GameObject talkPanel;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text dialogueText;
    [SerializeField] private float lineSeconds = 1.5f;
    [SerializeField] private float letterSeconds = 0.04f;

    public void OpenCloseTalkPanel(bool isOpen)
    {
        talkPanel.SetActive(isOpen);
    }

    public void StartDialogue()
    {
        OpenCloseTalkPanel(true);
    }

    public void ExitDialogue()
    {
        OpenCloseTalkPanel(false);
        nameText.text = string.Empty;
        dialogueText.text = string.Empty;

        // Closing a dialogue is what re-enables player interaction: PlayerSelectable ignores input
        // while this flag is false.
        GameManager.Instance.canController = true;
    }

    public IEnumerator SetDialogueText(string name, string text)
    {
        nameText.text = name;
        dialogueText.text = text;

        // The whole line appears at once, and only the wait grows with its length: 20 characters
        // at the defaults give 1.5 + 20 × 0.04 = 2.3 seconds.
        yield return new WaitForSeconds(lineSeconds + text.Length * letterSeconds);
    }

    public IEnumerator SetDialogueText(string text)
    {
        // Clears the speaker name, so a line shown this way has no name above it.
        return SetDialogueText(string.Empty, text);
    }
}
