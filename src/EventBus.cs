/*
 * A static callback that Interactable.Interact raises with the object after every interaction.
 */
using System;

public static class EventBus
{
    public static Action<Interactable> onTakeRitualObject;
}
