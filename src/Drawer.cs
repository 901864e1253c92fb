using UnityEngine;

public class Drawer : Interactable
{
    [SerializeField] float  openPosition = 0.7f;
    [SerializeField] float openSpeed = 2f;

    private Vector3 closedPosition;
    private Vector3 targetPositon;
    private bool isOpen = false;
    private bool isMoving = false;

    void Start()
    {
        closedPosition = transform.localPosition;
        targetPositon = closedPosition;
    }

    void Update()
    {
        if (isMoving)
        {
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPositon, openSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.localPosition, targetPositon) < 0.01f)
            {
                transform.localPosition = targetPositon;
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
            targetPositon = closedPosition;
            isOpen = false;
        }
        else
        {
            targetPositon = new Vector3(transform.localPosition.x + -openPosition, transform.localPosition.y, transform.localPosition.z);
            isOpen = true;
        }

        isMoving = true;
    }
}
