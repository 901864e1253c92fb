/*
 * Drives a character that walks on a NavMesh and shows states through Animator bool parameters.
 * SetAnim lowers the bool named in currentAnim and raises the new one, and the movement coroutines
 * switch to isWalk while walking and lower it on arrival. After reaching a point, the agent's
 * automatic rotation can be turned off so the body is turned by hand. LookToTarget and
 * StopLookToTarget switch a child LookAtFunction. NpcMovingForPlayer follows the player until
 * gm.StoryStep equals the given value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Npc : Interactable
{
    [HideInInspector] public Animator anim;
    protected LookAtFunction lookAtFunction;
    private NavMeshAgent agent;
    protected DialogueSystem dialogueSystem;

    private string currentAnim = "isIdle";
    private string playerName;

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        anim = GetComponent<Animator>();
        // This may be null if no child has the component, which the look methods check for.
        lookAtFunction = GetComponentInChildren<LookAtFunction>();
    }

    private void Start()
    {
        gm = GameManager.Instance;

        nameObject = LanguageSelected.instance.isRusLanguage ? rusName : engName;

        dialogueSystem = gm.dialogueSystem;
        player = gm.player;

        // Falls back to the NPC's own transform so zoomPosition is not left null after Start.
        if (zoomPosition == null)
        {
            zoomPosition = transform;
        }
    }

    public override void Interact()
    {
        base.Interact();

        // Fetches the dialogue system again if it was still null at Start.
        if (dialogueSystem == null)
        {
            dialogueSystem = gm.dialogueSystem;
        }
    }

    public void LookToTarget(Transform target)
    {
        if (lookAtFunction == null)
        {
            return;
        }

        lookAtFunction.SetTarget(target);
        lookAtFunction.ikActive = true;
    }

    public void StopLookToTarget()
    {
        if (lookAtFunction == null)
        {
            return;
        }

        lookAtFunction.ikActive = false;
    }

    public IEnumerator RotationToTarget(Transform target)
    {
        // Lowers the current bool but keeps its name in currentAnim, so the next SetAnim lowers it
        // again without effect.
        anim.SetBool(currentAnim, false);

        float currentTime = 0;

        while (true)
        {
            currentTime += Time.deltaTime;

            Vector3 direction = (target.position - transform.position).normalized;
            direction.y = 0; //забираем вектор вверх чтобы не было наклона по оси Х
            // Finishes within 0.1 degrees or after 1.5 seconds, snapping flat to face the target.
            if (Vector3.Angle(transform.forward, direction) <= 0.1f || currentTime > 1.5f)
            {
                transform.rotation = Quaternion.LookRotation(direction);
                break;
            }

            Quaternion lookRotation = Quaternion.LookRotation(direction);
            // At 150 degrees per second, a 180-degree turn takes 1.2 seconds, inside the
            // 1.5-second cap.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, 150 * Time.deltaTime);

            yield return null;
        }
    }

    public IEnumerator NpcMoveToPointWithRotate(Interactable targetInteraction, string animBoolName = null)
    {
        yield return null;

        SetAnim("isWalk");

        Vector3 targetPosition = targetInteraction.positionToInteract.position;
        // Uses the agent's height so a target above or below it does not keep the 0.1-unit arrival
        // check from passing.
        targetPosition.y = agent.transform.position.y;

        agent.updateRotation = true;
        agent.isStopped = false;

        agent.SetDestination(targetPosition);

        // Resumes only when the agent is within 0.1 units, with no time limit.
        yield return new WaitUntil(() => Vector3.Distance(agent.transform.position, targetPosition) < 0.1f);

        anim.SetBool("isWalk", false);
        agent.isStopped = true;

        // Takes rotation off the agent so the manual turn below is not overwritten.
        agent.updateRotation = false;

        float currentTime = 0;

        while (true)
        {
            currentTime += Time.deltaTime;

            // Вычисляем вектор направления к целевой точке
            Vector3 direction = (targetInteraction.zoomPosition.position - agent.transform.position).normalized;
            direction.y = 0; //забираем вектор вверх чтобы не было наклона по оси Х

            // Проверяем угол между текущим направлением объекта и направлением к цели
            if (Vector3.Angle(agent.transform.forward, direction) <= 0.1f || currentTime > 2.5f)
            {
                // Поворачиваем объект непосредственно к целевой точке
                agent.transform.rotation = Quaternion.LookRotation(direction);

                // With null, no bool stays raised, since isWalk was already lowered.
                if (animBoolName != null)
                {
                    SetAnim(animBoolName);
                }
                break;
            }

            Quaternion lookRotation = Quaternion.LookRotation(direction);
            // Turns at 180 degrees per second toward zoomPosition, capped at 2.5 seconds by the
            // check above.
            agent.transform.rotation = Quaternion.RotateTowards(agent.transform.rotation, lookRotation, 180 * Time.deltaTime);

            yield return null;
        }

        yield return null;
        // Hands rotation back to the agent one frame after the final snap.
        agent.updateRotation = true;
    }


    public IEnumerator NpcMoveToPoint(Vector3 targetPoint)
    {
        SetAnim("isWalk");

        Vector3 targetPosition = targetPoint;
        targetPosition.y = agent.transform.position.y;

        agent.updateRotation = true;
        agent.isStopped = false;

        agent.SetDestination(targetPosition);

        yield return new WaitUntil(() => Vector3.Distance(agent.transform.position, targetPosition) < 0.1f);

        // Unlike the rotating version, this lowers the walk bool without stopping the agent.
        anim.SetBool("isWalk", false);
    }

    public IEnumerator NpcMovingForPlayer(int step)
    {
        agent.updateRotation = true;
        agent.isStopped = false;

        agent.SetDestination(player.transform.position);

        // StoryStep is checked only between half-second waits. Until it matches, the NPC chases
        // the player when farther than 1.5 units and halts otherwise.
        while (gm.StoryStep != step) 
        {
            if (Vector3.Distance(agent.transform.position, player.transform.position) > 1.5f)
            {
                SetAnim("isWalk");
                agent.isStopped = false;
                agent.SetDestination(player.transform.position);
            }
            else
            {
                anim.SetBool("isWalk", false);
                agent.isStopped = true;
            }

            yield return new WaitForSeconds(.5f);
        }

        anim.SetBool("isWalk", false);
        agent.isStopped = true;
    }

    public void SetAnim(string animBoolName)
    {
        anim.SetBool(currentAnim, false);
        // Lowering the previous bool first leaves one tracked bool raised. Passing the same name
        // lowers it and then raises it again.
        anim.SetBool(animBoolName, true);

        currentAnim = animBoolName;
    }
}
