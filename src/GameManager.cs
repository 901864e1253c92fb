/*
 * Central scene object, reached through the static Instance. It holds the shared story step, the
 * flag that lets the player act, and links to the dialogue system, the player and the progress UI.
 * It also provides coroutines for timed info text, screen fades, and zooming and turning the
 * camera. Instance is set in Awake, and Interactable reads it in its own Awake, so GameManager
 * must wake first. The fade, zoom and turn methods only build routines, which callers must run
 * with StartCoroutine or yield from their own coroutines.
 */
using System;
using System.Collections;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    public DialogueSystem dialogueSystem;
    public PlayerSelectable player;
    public Image progressBar;
    public TMP_Text progressText;

    [SerializeField] private CinemachineCamera playerCamera;
    [SerializeField] private Image fadeImage;
    [SerializeField] private TMP_Text infoText;
    [SerializeField] private float infoSeconds = 4f;

    /// <summary>
    /// Moved on only by Interactable.Interact, through each object's table of step pairs.
    /// </summary>
    [HideInInspector] public int StoryStep;
    [HideInInspector] public bool isRusLanguage;
    /// <summary>
    /// Starts false, so PlayerSelectable blocks interaction until something sets it, such as
    /// DialogueSystem.ExitDialogue.
    /// </summary>
    [HideInInspector] public bool canController;

    private Coroutine infoCoroutine;
    private int zoomCount;

    private void Awake()
    {
        Instance = this;
        // Needs LanguageSelected's Awake to have run already; otherwise instance is null and this
        // line throws.
        isRusLanguage = LanguageSelected.instance.isRusLanguage;
    }

    public void ShowTextInfo(string text)
    {
        // Stops the previous timer first, so that an older routine cannot clear a newer message
        // before its own infoSeconds are up.
        if (infoCoroutine != null)
        {
            StopCoroutine(infoCoroutine);
        }
        infoCoroutine = StartCoroutine(ShowTextInfoRoutine(text));
    }

    private IEnumerator ShowTextInfoRoutine(string text)
    {
        infoText.text = text;
        yield return new WaitForSeconds(infoSeconds);
        infoText.text = string.Empty;
    }

    public IEnumerator FadeOut(float seconds)
    {
        return Fade(1f, seconds);
    }

    public IEnumerator FadeIn(float seconds)
    {
        return Fade(0f, seconds);
    }

    private IEnumerator Fade(float endAlpha, float seconds)
    {
        // Captures the starting colour once and lerps alpha from that start, so fading out from 0
        // over 1 second gives alpha 0.5 at time 0.5.
        Color color = fadeImage.color;

        for (float time = 0; time < seconds; time += Time.deltaTime)
        {
            fadeImage.color = new Color(color.r, color.g, color.b, Mathf.Lerp(color.a, endAlpha, time / seconds));
            yield return null;
        }

        // The loop stops just short of the full time (its last frame is at 0.98 of a 1 second
        // fade), so the end alpha is set exactly here; with zero seconds, the loop is skipped and
        // the alpha jumps straight to the end.
        fadeImage.color = new Color(color.r, color.g, color.b, endAlpha);
    }

    public CinemachineCamera CurrentCamera()
    {
        return playerCamera;
    }

    // The newest zoom takes the lens over; one that is overtaken ends where it is.
    public IEnumerator ZoomingCam(float fieldOfView, float speed)
    {
        // The counter is bumped on the routine's first step, not on the call, and a running zoom
        // exits as soon as a later one has bumped it.
        int zoom = ++zoomCount;
        CinemachineCamera cam = CurrentCamera();

        // Exact equality does end the loop, because MoveTowards returns the target itself once it
        // is within one step; at speed 10 a step is 0.2 degrees of field of view.
        while (zoom == zoomCount && cam.Lens.FieldOfView != fieldOfView)
        {
            cam.Lens.FieldOfView = Mathf.MoveTowards(cam.Lens.FieldOfView, fieldOfView, speed * Time.deltaTime);
            yield return null;
        }
    }

    public IEnumerator FollowRotationCam(Transform target, float rotationSpeed)
    {
        // Covers a fixed fraction of the remaining angle each frame, so the turn slows as it
        // closes in; a rotationSpeed × deltaTime of 1 or more snaps at once.
        return TurnCam(target, (from, to) => Quaternion.Slerp(from, to, rotationSpeed * Time.deltaTime));
    }

    public IEnumerator FollowTowardsRotationCam(Transform target, float degreesPerSecond)
    {
        // Turns at a steady rate regardless of how far there is to go.
        return TurnCam(target, (from, to) => Quaternion.RotateTowards(from, to, degreesPerSecond * Time.deltaTime));
    }

    private IEnumerator TurnCam(Transform target, Func<Quaternion, Quaternion, Quaternion> turn)
    {
        Transform cam = CurrentCamera().transform;

        while (true)
        {
            // The target is read again each frame, so a moving target is followed until the camera
            // comes within 0.5 degrees, where it snaps and the routine ends.
            Quaternion lookRotation = Quaternion.LookRotation(target.position - cam.position);
            if (Quaternion.Angle(cam.rotation, lookRotation) <= 0.5f)
            {
                cam.rotation = lookRotation;
                break;
            }

            cam.rotation = turn(cam.rotation, lookRotation);
            yield return null;
        }
    }
}
