/*
 * Base for objects in the world that the player can use. In Awake it caches GameManager and the
 * player and picks the name for the chosen language. Interact moves the shared story step on
 * through this object's step table and then raises EventBus.onTakeRitualObject. RunProgress and
 * StopProgress drive the progress bar and text that GameManager holds, so only one progress
 * display exists at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Interactable : MonoBehaviour
{
    [HideInInspector] public string nameObject;
    [SerializeField] protected string rusName;
    [SerializeField] protected string engName;

    public Transform zoomPosition;
    public Transform positionToInteract;

    // Interacting at storySteps[i] moves the story on to nextStorySteps[i].
    [SerializeField] private List<int> storySteps = new();
    [SerializeField] private List<int> nextStorySteps = new();

    protected GameManager gm;
    protected PlayerSelectable player;

    private void Awake()
    {
        // Relies on GameManager.Awake having run already, since that is where Instance is set.
        gm = GameManager.Instance;
        player = gm.player;

        nameObject = LanguageSelected.instance.isRusLanguage ? rusName : engName;
    }

    public virtual void Interact()
    {
        // The first match wins and unlisted steps leave the story as it is. With storySteps [2, 5]
        // and nextStorySteps [3, 6], step 5 finds index 1 and becomes 6. nextStorySteps must be at
        // least as long as storySteps.
        int index = storySteps.IndexOf(gm.StoryStep);
        if (index >= 0)
        {
            gm.StoryStep = nextStorySteps[index];
        }

        // Raised on every interaction, whether or not the step changed.
        EventBus.onTakeRitualObject?.Invoke(this);
    }

    public IEnumerator RunProgress(string text, float seconds)
    {
        gm.progressText.text = text;
        gm.progressBar.gameObject.SetActive(true);

        for (float time = 0; time < seconds; time += Time.deltaTime)
        {
            gm.progressBar.fillAmount = time / seconds;
            yield return null;
        }

        // The bar ends full and stays visible until StopProgress hides it.
        gm.progressBar.fillAmount = 1f;
    }

    public IEnumerator StopProgress()
    {
        gm.progressText.text = string.Empty;
        gm.progressBar.gameObject.SetActive(false);
        // Does its work on the first step, so it can be yielded or started like the other
        // routines.
        yield break;
    }
}
