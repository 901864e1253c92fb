/*
 * Swings an object about the world Y axis between the rotation it had at Start and that rotation
 * turned by -openAngle degrees. The public calls only pick a target and set the flags. Update then
 * turns the object toward the target each frame and clears isMoving when it arrives, so any call
 * made while it is still turning is dropped.
 */
using UnityEngine;

public class Door : Interactable
{
    [SerializeField] float openAngle = 120f;
    [SerializeField] float openSpeed = 150f;

    private Quaternion closedRotation;
    private Quaternion targetRotation;
    private bool isOpen = false;
    private bool isMoving = false;

    private void Start()
    {
        gm = GameManager.Instance;

        // Picks the display name from the language flag once, at Start.
        nameObject = LanguageSelected.instance.isRusLanguage ? rusName : engName;

        closedRotation = transform.rotation;
        targetRotation = closedRotation;
    }

    void Update()
    {
        if (isMoving)
        {
            // Turns at most openSpeed degrees per second, so the default 120 degrees at 150 takes
            // 0.8 seconds.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, openSpeed * Time.deltaTime);
            // Snaps the last fraction of a degree so the target rotation is reached exactly.
            if (Quaternion.Angle(transform.rotation, targetRotation) < 0.1f)
            {
                transform.rotation = targetRotation;
                isMoving = false;
            }
        }
    }

    public override void Interact()
    {
        ToggleDoor();
    }

    public void CloseDoor()
    {
        if (isMoving)
            return;

        if (isOpen)
        {
            targetRotation = closedRotation;
            isOpen = false;
            isMoving = true;
        }
    }

    public void OpenDoor()
    {
        if (isMoving)
            return;

        if (!isOpen)
        {
            // Multiplying on the left applies the turn about the world Y axis, not the object's
            // own axis.
            targetRotation = Quaternion.Euler(0, -openAngle, 0) * closedRotation;
            isOpen = true;
            isMoving = true;
        }
    }

    public void ToggleDoor()
    {
        if (isMoving)
            return;

        if (isOpen)
        {
            targetRotation = closedRotation;
            isOpen = false;
        }
        else
        {
            targetRotation = Quaternion.Euler(0, -openAngle, 0) * closedRotation;
            isOpen = true;
        }

        isMoving = true;
    }
}
