/*
 * An Interactable whose worms object can be shown or hidden on request.
 */
using UnityEngine;

public class PlateForKate : Interactable
{
    [SerializeField] private GameObject worms;

    public void EnabledPlateWorms(bool isEnabled)
    {
        worms.SetActive(isEnabled);
    }
}
