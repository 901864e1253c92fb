/*
 * Turns an animated character's head toward a target during the IK pass while ikActive is set and
 * a target exists. Otherwise it sets the look weight to zero, so the head follows its animation.
 */
using UnityEngine;

public class LookAtFunction : MonoBehaviour
{
    public bool ikActive;

    [SerializeField] private float lookWeight = 1f;

    private Animator anim;
    private Transform lookTarget;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void SetTarget(Transform target)
    {
        lookTarget = target;
    }

    private void OnAnimatorIK()
    {
        if (ikActive && lookTarget != null)
        {
            anim.SetLookAtWeight(lookWeight);
            anim.SetLookAtPosition(lookTarget.position);
        }
        else
        {
            anim.SetLookAtWeight(0);
        }
    }
}
