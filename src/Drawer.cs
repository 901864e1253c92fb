/*
 * Slides an object along its local X axis by openPosition. Update moves it toward the target at
 * openSpeed units per second and snaps once it is within 0.01 units. Interact runs the base
 * Interactable behaviour, then ToggleDoor flips between the Start position and the open one, and
 * ignores calls made while it is sliding.
 */
using UnityEngine;

public class Drawer : Interactable
{
    [SerializeField] float  openPosition = 0.7f;
    [SerializeField] float openSpeed = 2f;

    private Vector3 closedPosition;
    private Vector3 targetPosition;
    private bool isOpen = false;
    private bool isMoving = false;

    void Start()
    {
        closedPosition = transform.localPosition;
        targetPosition = closedPosition;
    }

    void Update()
    {
        if (isMoving)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPosition, openSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.localPosition, targetPosition) < 0.01f)
            {
                transform.localPosition = targetPosition;
                isMoving = false;
            }
        }
    }

    public override void Interact()
    {
        base.Interact();
        ToggleDoor();
    }

    public void ToggleDoor()
    {
        if (isMoving)
            return;
        if (isOpen)
        {
            targetPosition = closedPosition;
            isOpen = false;
        }
        else
        {
            // The open point is taken from the current position, which matches closedPosition
            // after a finished close because closing snaps exactly; for example, x 0 gives x -0.7.
            targetPosition = new Vector3(transform.localPosition.x - openPosition, transform.localPosition.y, transform.localPosition.z);
            isOpen = true;
        }

        isMoving = true;
    }
}
