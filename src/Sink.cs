/*
 * An Interactable that ignores interaction while isBusy is set and otherwise acts like its base.
 */
using UnityEngine;

public class Sink : Interactable
{
    [HideInInspector] public bool isBusy;

    public override void Interact()
    {
        if (isBusy)
            return;

        base.Interact();
    }
}
