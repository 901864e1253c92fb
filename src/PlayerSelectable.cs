/*
 * Passes the player's interact action to the selected Interactable, but only while GameManager
 * allows control.
 */
using UnityEngine;

public class PlayerSelectable : MonoBehaviour
{
    [HideInInspector] public Interactable selectedObject;

    private GameManager gm;

    private void Start()
    {
        // Read in Start, after every Awake, by which point GameManager has set Instance.
        gm = GameManager.Instance;
    }

    public void InteractWithSelected()
    {
        if (selectedObject == null || !gm.canController)
            return;

        selectedObject.Interact();
    }
}
