/*
 * Runs a scripted, linear story as a chain of coroutines. Start launches Dialogue_0 only when
 * GameManager's StoryStep is 0; Dialogue_0 hands off to Dialogue_1, which hands off to Dialogue_2,
 * and that one ends with credits and a reload of scene 0. The coroutines work with other game code
 * through gm.StoryStep: they set some values themselves and block with WaitUntil on values that
 * something else must set, such as 20, 30, 130, 140, 150, 160, 180 and 200. Each spoken segment
 * sits between StartTalk and ExitTalk, and the SetDialogueText overloads in between wait for each
 * line to finish. Camera-follow coroutines share the followCoroutine handle, so each new follow
 * stops the one recorded before it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.AI;
using Unity.Cinemachine;

/// <summary>
/// Every serialized reference is dereferenced directly by the story coroutines, so each one must be
/// assigned in the scene for the sequence to run through.
/// </summary>
public class Story : MonoBehaviour
{
    [SerializeField] private DialogueSystem dialogueSystem;
    [SerializeField] private PlayerSelectable player;

    /// <summary>
    /// Ritual items the player still has to collect. TakeRitualObject removes an entry as it is
    /// collected, and the list reaching zero ends the gathering phase.
    /// </summary>
    [SerializeField] private List<Interactable> ritualObjects = new();
    
    /// <summary>
    /// Set true by MonsterMovingToTarget once the monster is within 0.2 units of its target.
    /// Dialogue_2 resets it after moving the monster to the cemetery.
    /// </summary>
    private bool monsterCompletedTarget;

    [SerializeField] private AudioSource music_1;
    [SerializeField] private AudioSource music_2;
    [SerializeField] private AudioSource zvonokVDverSound;
    [SerializeField] private AudioSource washingHandsSound;
    [SerializeField] private AudioSource eatingSound;
    [SerializeField] private AudioSource afraidFoodSoud;
    [SerializeField] private AudioSource scrimerSound;
    [SerializeField] private AudioSource scrimer_2Sound;
    [SerializeField] private AudioSource endSound;

    [SerializeField] private Npc Liza;
    [SerializeField] private Npc Maria;
    [SerializeField] private Npc Matvey;

    [SerializeField] private Animator monsterAnim;
    [SerializeField] private Animator cameraAnim;
    /// <summary>
    /// Speaker labels for the player and the monster, filled in Start from gm.isRusLanguage and
    /// passed as the name argument of SetDialogueText.
    /// </summary>
    [HideInInspector] public string myName;
    [HideInInspector] public string monsterName;

    [SerializeField] private Door door;
    [SerializeField] private Door sinkDoor;
    [SerializeField] private Transform kitchenPosition;
    [SerializeField] private Transform monster;
    [SerializeField] private Transform monsterHead;
    [SerializeField] private Transform cemeteryPos;
    [SerializeField] private Transform cemeteryMonsterPos;
    [SerializeField] private Transform playerMonsterPos;
    [SerializeField] private Transform mariaPos;

    [SerializeField] private Interactable sink;
    [SerializeField] private Interactable varenikLiza;
    [SerializeField] private Interactable varenikMaria;
    [SerializeField] private Interactable plateForKate;
    [SerializeField] private Interactable shelfRoomLiza;
    [SerializeField] private Interactable ritualPlace;
    [SerializeField] private Interactable graveKate;

    /// <summary>
    /// Quest slots shown on screen. Awake clears them, and Dialogue_1 writes to indexes 0 through
    /// 3, so the list needs at least four entries.
    /// </summary>
    [SerializeField] private List<TMP_Text> questsText = new();
    [SerializeField] private TMP_Text titleText, mabyText;
    [SerializeField] private TMP_Text creditsText;

    [SerializeField] private Light monsterLight;

    private GameManager gm;

    /// <summary>
    /// Handle of the camera-follow coroutine currently running on gm. ExitTalk stops it, and so
    /// does each new FollowRotationCam or FollowTowardsRotationCam call.
    /// </summary>
    private Coroutine followCoroutine;

    /// <summary>
    /// Copied from LanguageSelected in Start and used to pick the language of every dialogue line
    /// and quest text. The two speaker names are taken from gm.isRusLanguage.
    /// </summary>
    public bool isRusLanguage;

    /// <summary>
    /// Clears all quest slots before Start runs, so no text from the scene shows before the story
    /// assigns it.
    /// </summary>
    private void Awake()
    {
        foreach (var text in questsText) text.text = string.Empty;
    }

    void Start()
    {
        gm = GameManager.Instance;

        isRusLanguage = LanguageSelected.instance.isRusLanguage;
        monsterName = gm.isRusLanguage ? "Жуткий голос" : "Creepy voice";
        myName = gm.isRusLanguage ? "Я" : "I";


        // The story starts only from step 0. Any other StoryStep leaves this component idle.
        // StopAllCoroutines makes sure no earlier coroutine of this component runs alongside the
        // new sequence.
        if(gm.StoryStep == 0)
        {
            StopAllCoroutines();
            StartCoroutine(Dialogue_0());
        }        
    }

    /// <summary>
    /// Subscribed to EventBus.onTakeRitualObject during the gathering phase. Only objects still in
    /// ritualObjects start a pickup dialogue, so an object that was already collected, or one not
    /// in the list, is ignored. The match uses Unity object equality against each entry.
    /// </summary>
    public void TakeRitualObject(Interactable obj)
    {
        for (int i = 0; i < ritualObjects.Count; i++)
        {
            if (obj == ritualObjects[i])
            {
                // The coroutine runs until its first yield, a 0.5 s wait, before Remove executes.
                // Its Count check later therefore sees the list without this object. With four
                // items, the fourth pickup leaves Count at 0.
                StartCoroutine(DialogueTakeObject(obj));
                ritualObjects.Remove(obj);
            }
        }
        
    }

    /// <summary>
    /// Identifies the item by its nameObject in either language and plays the matching line. It
    /// then clears the quest slot whose text equals questToClear and, after the last item, ends the
    /// gathering phase. The quest strings compared here must match those Dialogue_1 writes into
    /// questsText.
    /// </summary>
    private IEnumerator DialogueTakeObject(Interactable obj)
    {
        // The rotation is not awaited. Liza keeps turning toward the player during the 0.5 s wait
        // and into the dialogue.
        StartCoroutine(Liza.RotationToTarget(player.transform));
        yield return new WaitForSeconds(0.5f);

        StartTalk();

        // Stays empty if nameObject matches none of the four names. The loop below then only hits
        // a slot that is already empty, so nothing visible changes.
        string questToClear = string.Empty;
        if(obj.nameObject == "Спички" || obj.nameObject == "Matches")
        {
            yield return SetDialogueText(Liza, isRusLanguage ? "Этими спичками мы сможем зажечь свечи." : "We can light the candles with these matches.");
            gm.ShowTextInfo(isRusLanguage ? "Лиза взяла спички..." : "Lisa took the matches...");
            questToClear = obj.nameObject;
        }
        else if(obj.nameObject == "Наша с Лизой фотография" || obj.nameObject == "A photo of Lisa and me")
        {
            yield return SetDialogueText(Liza, isRusLanguage ? "Да, это та самая фотография... в лагере... помнишь?" : "Yes, this is that very picture... from our time at camp... do you remember?");
            yield return SetDialogueText(myName, isRusLanguage ? "Да, но почему-то воспоминания какие-то смутные... Я не помню как именно мы сделали эту фотографию... всё как в тумане..." : "Yes, but my memories are a bit vague... I can’t recall exactly how we got this picture... It’s all so like in a fog...");
            yield return SetDialogueText(Liza, isRusLanguage ? "Ничего страшного. В любом случае, это всё в прошлом." : "It’s all right. Anyway, it’s all in the past.");
            gm.ShowTextInfo(isRusLanguage ? "Лиза взяла фотографию..." : "Lisa took the photo…");
            questToClear = obj.nameObject;
        }
        else if(obj.nameObject == "Выдвижной ящик" || obj.nameObject == "Drawer")
        {
            yield return SetDialogueText(Liza, isRusLanguage ? "О, посмотри, здесь как раз 5 свечей. То, что надо." : "Oh, look, there are exactly five candles here. Just what we need.");
            gm.ShowTextInfo(isRusLanguage ? "Лиза взяла свечи..." : "Lisa took the candles...");
            // The drawer's name differs from its quest slot text, so the slot is found by the
            // candles text that Dialogue_1 wrote.
            questToClear = isRusLanguage ? "Свечи" : "Candles";
        }
        else if(obj.nameObject == "Пустая коробка" || obj.nameObject == "Empty box")
        {
            yield return SetDialogueText(Liza, isRusLanguage ? "О да, эта коробка как раз то, что нужно." : "Oh yeah, this box is just right!");
            gm.ShowTextInfo(isRusLanguage ? "Лиза взяла пустую коробку..." : "Lisa took the empty box...");
            questToClear = obj.nameObject;
        }
        
        // Only the first slot with matching text is cleared, because the loop breaks after one
        // match.
        foreach (var quest in questsText)
        {
            if(quest.text == questToClear)
            {
                quest.text = string.Empty;
                break;
            }
        }

        // The last pickup unsubscribes from the event, so later pickups no longer reach
        // TakeRitualObject. It also sets StoryStep to 105.
        if(ritualObjects.Count == 0)
        {
            yield return new WaitForSeconds(1f);
            yield return SetDialogueText(Liza, isRusLanguage ? "Мы нашли все, что нам нужно — давай вернемся в комнату!" : "We found everything we need — come on, let’s head back to the room!");
            EventBus.onTakeRitualObject -= TakeRitualObject;
            gm.StoryStep = 105;
        }

        yield return ExitTalk();
    }


    /// <summary>
    /// Opening sequence covering the doorbell, the title cards, the exchange at the door, hand
    /// washing and seating at the table. It ends by waiting for StoryStep 20 and then 30, which
    /// other code must set, before starting Dialogue_1.
    /// </summary>
    private IEnumerator Dialogue_0()
    {
        // FadeOut(0) makes the screen dark at once, and the monster and its light are hidden until
        // Dialogue_2 reveals them.
        StartCoroutine(gm.FadeOut(0));
        monsterLight.enabled = false;
        monster.gameObject.SetActive(false);
        Matvey.SetAnim("isSittingTableMatvey");
        Maria.SetAnim("isWalk");
        Liza.SetAnim("isIdle");
        StartTalk();
        yield return null;

        // Gives the dialogue system the speaker names of the monster and the three NPCs before any
        // line is shown.
        dialogueSystem.Monster = monsterName;
        dialogueSystem.Liza = Liza.nameObject;
        dialogueSystem.Maria = Maria.nameObject;
        dialogueSystem.Matvey = Matvey.nameObject;

        // A duration of 0 skips FadeCoroutine's loop, so both title texts get alpha 0 at once,
        // before ShowTitleRoutine fades them in.
        StartCoroutine(FadeCoroutine(titleText, 0f, 0f));
        StartCoroutine(FadeCoroutine(mabyText, 0f, 0f));

        yield return new WaitForSeconds(1f);
        zvonokVDverSound.Play();
        // Not awaited. The title cards run about 15.5 s alongside the waits here, while music
        // starts 13 s after this coroutine began.
        StartCoroutine(ShowTitleRoutine());

        yield return new WaitForSeconds(12f);

        music_1.Play();

        // The fade-in starts only once the doorbell sound has finished, so it comes at 13 s or
        // later.
        yield return new WaitWhile(() => zvonokVDverSound.isPlaying);

        yield return StartCoroutine(gm.FadeIn(1f));
        
        yield return SetDialogueText(Maria, isRusLanguage ? "Лиза, это ты?" : "Lisa, is that you?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Ну а кто ещё? Я конечно." : "Well, who else? Me, of course.");
        yield return SetDialogueText(Maria, isRusLanguage ? "Минуточку..." : "Just a moment...");
        yield return new WaitForSeconds(1f);
        Maria.SetAnim("isIdle");
        door.ToggleDoor();
        yield return new WaitForSeconds(0.5f);
        yield return SetDialogueText(isRusLanguage ? "Мама Лизы бросила неуверенный взгляд за плечо Лизы, в мою сторону, на секунду мне показалось, что она смотрит не на меня, а сквозь меня..." : "Lisa's mom cast an uncertain glance over Lisa's shoulder, in my direction, and for a second it seemed to me that she was not looking at me, but through me..."); 
        yield return SetDialogueText(Maria, isRusLanguage ? "Ты с Катей?" : "Are you with Katya?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Да, сейчас же дни гаданий... сегодня я наконец сделаю это с ней..." : "Yes, these are the days of fortune-telling... today I will finally do it with her...");
        yield return SetDialogueText(myName, isRusLanguage ? "Эм... Лиза?" : "Um... Lisa?");
        // Awaited so that Liza faces the player before answering. The turn back toward Maria below
        // is not awaited, so Maria talks while Liza is still turning.
        yield return StartCoroutine(Liza.RotationToTarget(player.transform));
        yield return SetDialogueText(Liza, isRusLanguage ? "Что?" : "Yes?");
        yield return SetDialogueText(myName, isRusLanguage ? "Что именно ты собираешься сегодня со мной делать?" : "What exactly are you going to do with me today?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Как это, что? Мы ведь хотели погадать, помнишь? Я тебе сегодня об этом рассказывала." : "What do you mean, 'what'? We were going to tell fortunes, remember? I told you about it today.");
        yield return SetDialogueText(myName, isRusLanguage ? "А, да? Наверное, я забыла..." : "Oh, really? I must have forgotten…");
        yield return SetDialogueText(Liza, isRusLanguage ? "Ну ты и глупышка." : "Oh, come on, you silly thing!");
        yield return SetDialogueText(myName, isRusLanguage ? "Сама такая." : "So are you!");
        StartCoroutine(Liza.RotationToTarget(Maria.transform));
        yield return SetDialogueText(Maria, isRusLanguage ? "Так, ладно, мойте руки и проходите на кухню, я накрываю на стол." : "So, okay, wash your hands and come into the kitchen, I'm setting the table.");

        yield return ExitTalk();
                    
        // Maria walks to the kitchen in parallel, while the sequence waits for Liza to reach the
        // sink and start the washing animation.
        StartCoroutine(Maria.NpcMoveToPoint(kitchenPosition.position));

        yield return StartCoroutine(Liza.NpcMoveToPointWithRotate(sink, "isWashing"));

        washingHandsSound.Play();
        // The sink is cast to Sink and marked busy for the 8 s of washing sound, then freed. The
        // cast assumes the assigned Interactable is a Sink.
        var myWater = sink as Sink;
        myWater.isBusy = true;
        yield return new WaitForSeconds(8f);
        washingHandsSound.Stop();
        myWater.isBusy = false;
        
        // Liza goes to the table unawaited. Maria follows only after some other code sets
        // StoryStep to 20.
        StartCoroutine(Liza.NpcMoveToPointWithRotate(varenikLiza, "isSittingTable"));

        yield return new WaitUntil(() => gm.StoryStep == 20);

        StartCoroutine(Maria.NpcMoveToPointWithRotate(varenikMaria, "isSittingTableMaria"));

        yield return new WaitUntil(() => gm.StoryStep == 30);       
        
        // Started as a new coroutine instead of awaited, so Dialogue_0 ends here and Dialogue_1
        // runs on its own.
        StartCoroutine(Dialogue_1());
    }

    /// <summary>
    /// Dinner scene with the plate scare, followed by the book search and the ritual setup. Liza
    /// leads the player using NpcMovingForPlayer with steps 50, 70, 90 and 110 in between, and the
    /// sequence then waits for StoryStep 130 and 140 before starting Dialogue_2.
    /// </summary>
    private IEnumerator Dialogue_1()
    {
        yield return new WaitForSeconds(4f);

        StartTalk();

        yield return SetDialogueText(Maria, isRusLanguage ? "Ну, что ж, раз уж все в сборе, предлагаю начать." : "Well, since everyone is here, I suggest we begin.");
        yield return SetDialogueText(Maria, isRusLanguage ? "Напоминаю, в некоторых варениках присутствуют сюрпризы, если почувствуете что-то неладное говорите мне, я буду расшифровывать." : "Just a reminder, some of the vareniki contain surprises. If you feel something’s off, let me know — I’ll figure it out.");
        yield return SetDialogueText(Matvey, isRusLanguage ? "Ух ты, я люблю сюрпризы. Давайте скорее есть." : "Whoa, I love surprises! Come on, let’s dig in!");

        Matvey.SetAnim("isEatingMatvey");
        yield return new WaitForSeconds(0.3f);
        eatingSound.Play();
        Liza.SetAnim("isEating");
        yield return new WaitForSeconds(0.5f);
        Maria.SetAnim("isEatingMaria");
        // Waiting hides the talk panel for the pause, so the eating animations play without a text
        // box.
        yield return Waiting(10f);
        yield return SetDialogueText(Liza, isRusLanguage ? "Ммм, кажется, мне попалось что-то сладкое." : "Mmm, looks like I got something sweet here!");
        Maria.SetAnim("isSittingTableMaria");
        yield return SetDialogueText(Maria, isRusLanguage ? "Это сахар - очень хороший знак. Год будет лёгким и благоприятным." : "It’s sugar — a very good sign. The year will be easy and favourable.");
        Maria.SetAnim("isEatingMaria");
        yield return Waiting(3f);
        yield return SetDialogueText(Matvey, isRusLanguage ? "Мама, а у меня... посмотри! Я нашёл какую-то бусинку!" : "Mom, look, look! I found a something bead!");
        Maria.SetAnim("isSittingTableMaria");
        yield return SetDialogueText(Maria, isRusLanguage ? "Ух ты! Это значит, что на каждый праздник тебя будут одаривать подарками." : "Wow! This means that you will be showered with gifts for every holiday!");
        yield return SetDialogueText(Matvey, isRusLanguage ? "Одаривать подарками? Это же сколько у меня будет подарков? Я так люблю подарки... мама, ты же знаешь..." : "Shower me with gifts? Just think how many gifts I’ll have? I love gifts so much… Mom, you know that... ");
        yield return SetDialogueText(Maria, isRusLanguage ? "Знаю." : "I know.");
        Matvey.SetAnim("isSittingTableMatvey");
        yield return SetDialogueText(Matvey, isRusLanguage ? "Всё, я иду спать." : "That’s it, I’m going to bed.");
        yield return SetDialogueText(Maria, isRusLanguage ? "Идёшь спать? Почему так рано?" : "Going to bed? Why so early?");
        yield return SetDialogueText(Matvey, isRusLanguage ? "Потому что я больше не могу ждать, хочу поскорее дождаться праздников." : "I just can't wait any longer, I want to wait for the holidays as soon as possible.");

        // Matvey walks to the sink while the camera turns to Liza at speed 1. Neither is awaited,
        // and the scene only pauses for 2 s.
        StartCoroutine(Matvey.NpcMoveToPointWithRotate(sink));
        StartCoroutine(FollowRotationCam(Liza.zoomPosition, 1f));

        yield return Waiting(2f);

        yield return SetDialogueText(Liza, isRusLanguage ? "Вот дурик." : "He is so stupid.");
        yield return SetDialogueText(Maria, isRusLanguage ? "Лиза! Не смей так разговаривать с братом." : "Lisa! Don’t speak to your brother like that.");
        yield return SetDialogueText(Liza, isRusLanguage ? "(вздох)" : "(sigh)");
        
        yield return Waiting(1f);

        // The panel is hidden before the camera turns to the plate, and the next SetDialogueText
        // opens it again.
        dialogueSystem.OpenCloseTalkPanel(false);
        yield return FollowTowardsRotationCam(plateForKate.zoomPosition, 25f);        
        yield return SetDialogueText(myName, isRusLanguage ? "(думает) Наверное я тоже должна немного поесть..." : "(thinking) I guess I should eat a little too...");
        
        dialogueSystem.OpenCloseTalkPanel(false);
        // Plays a 5 s progress on the plate, then stops it before the player's thoughts appear.
        yield return StartCoroutine(plateForKate.RunProgress(isRusLanguage ? "Кушаю..." : "Eating...", 5f));
        yield return StartCoroutine(plateForKate.StopProgress());
        yield return SetDialogueText(myName, isRusLanguage ? "(думает) Странно, я вообще не чувствую никакого вкуса... как будто эти вареники ненастоящие..." : "(thinking) That’s strange, I can’t taste anything at all... It’s like these dumplings aren’t real...");
        yield return SetDialogueText(myName, isRusLanguage ? "(думает) Я не понимаю - это что-то со мной, или..." : "(thinking) I don’t understand — is it something me, or...?"); 
        
        // The worms are enabled while the screen is dark. The camera then turns back to the plate
        // and the screen fades in over 0.5 s while the view zooms, so the worms are only seen
        // during the reveal.
        yield return gm.FadeOut(1f);
        var plate = plateForKate as PlateForKate;
        plate.EnabledPlateWorms(true);
        yield return FollowTowardsRotationCam(plateForKate.zoomPosition, 30f);
        yield return gm.ZoomingCam(60f, 70f);
        StartCoroutine(gm.FadeIn(0.5f));
        StartCoroutine(gm.ZoomingCam(45f, 4f));
        music_1.Stop();
        afraidFoodSoud.Play();
        yield return SetDialogueText(myName, isRusLanguage ? "Ааааа! Что это, черт возьми, такое?!" : "Aaaaah! What the hell is this?!");
        Liza.SetAnim("isSittingTable");
        eatingSound.Stop();
        music_1.Play();
        yield return SetDialogueText(Liza, isRusLanguage ? "Что? Что случилось?" : "What? What happened?");
        yield return SetDialogueText(myName, isRusLanguage ? "В моей тарелке, там... эти!" : "In my plate, there… it’s these things!");
        yield return SetDialogueText(Liza, isRusLanguage ? "Кто?" : "Who?");
        // The worms are turned off while Liza asks, so when the camera returns to the plate it
        // looks normal again.
        plate.EnabledPlateWorms(false);
        dialogueSystem.OpenCloseTalkPanel(false);
        yield return FollowTowardsRotationCam(plateForKate.zoomPosition, 25f);        
        yield return new WaitForSeconds(1f);
        yield return SetDialogueText(myName, isRusLanguage ? "Н-нет... ничего... наверное, мне просто померещилось..." : "N‑no... nothing... must’ve just been seeing things...");
        yield return SetDialogueText(Liza, isRusLanguage ? "Может, тогда пойдём в мою комнату? Мне уже не терпится погадать." : "How about you come to my room? I really can't wait to tell fortunes!");
        yield return SetDialogueText(myName, isRusLanguage ? "Да, пошли..." : "Yes, let's go...");

        yield return ExitTalk();

        Matvey.gameObject.SetActive(false);

        // Step 40 comes before Liza's move toward step 50. Matvey is deactivated first because he
        // has left the table.
        gm.StoryStep = 40;

        yield return Liza.NpcMovingForPlayer(50);
        yield return null;


        yield return Liza.NpcMoveToPointWithRotate(shelfRoomLiza, "isFinding");

        yield return new WaitForSeconds(5f);

        StartTalk();

        yield return SetDialogueText(Liza, isRusLanguage ? "Хм... куда же я её положила?" : "Hmm… where did I put it?");
        yield return SetDialogueText(myName, isRusLanguage ? "Что ты ищешь?" : "What are you looking for?");
        // The search animation is switched off directly on the animator before Liza turns toward
        // the player.
        Liza.anim.SetBool("isFinding", false);
        StartCoroutine(Liza.RotationToTarget(player.transform));
        yield return SetDialogueText(Liza, isRusLanguage ? "Книгу с ритуалами... она наверное на какой-то полке или в шкафу. Давай поищем?" : "The book with the rituals it’s probably on some shelf or in the closet. Let’s look for it?");
        yield return SetDialogueText(myName, isRusLanguage ? "Хорошо..." : "Okay...");

        yield return ExitTalk();

        gm.StoryStep = 60;
        // Slot 0 holds the book quest and is cleared once Liza confirms the book below.
        questsText[0].text = isRusLanguage ? "Найти книгу для ритуалов" : "Find a book for rituals.";


        yield return Liza.NpcMovingForPlayer(70);

        yield return new WaitForSeconds(0.5f);

        StartTalk();

        StartCoroutine(Liza.RotationToTarget(player.transform));
        yield return SetDialogueText(Liza, isRusLanguage ? "Да, это она. В этой книге много ритуалов. Пошли скорее в мою комнату, мне уже не терпится начать." : "Yes, this is it. There are many rituals in this book. Let’s go to my room quickly, I can’t wait to get start.");

        yield return ExitTalk();

        questsText[0].text = string.Empty;

        gm.StoryStep = 80;


        yield return Liza.NpcMovingForPlayer(90);

        // The ritual place is cast to RitualPlace so its allObjects and FiresCandles can be used.
        // Only its first object is shown at this point.
        var ritual = ritualPlace as RitualPlace;
        yield return Liza.NpcMoveToPointWithRotate(ritualPlace, "isUsingRitual");
        ritual.allObjects[0].SetActive(true);


        yield return new WaitForSeconds(7f);

        StartTalk();

        yield return SetDialogueText(Liza, isRusLanguage ? "Хм... Здесь написано, что нам нужны свечи, пустая коробка и наша с тобой фотография... ну и спички, конечно же, для разжигания свечей. Давай найдём всё необходимое?" : "Hmm... So it says we need candles, an empty box, and our photo... oh, and matches, obviously, to light the candles. Let's find all that stuff?");


        yield return ExitTalk();

        // These four texts must equal the strings DialogueTakeObject compares against, or the
        // slots will not clear on pickup.
        questsText[0].text = isRusLanguage ? "Свечи" : "Candles";
        questsText[1].text = isRusLanguage ? "Наша с Лизой фотография" : "A photo of Lisa and me";
        questsText[2].text = isRusLanguage ? "Спички" : "Matches";
        questsText[3].text = isRusLanguage ? "Пустая коробка" : "Empty box";

        gm.StoryStep = 100;

        // The subscription comes after the quests are shown, so only pickups from this point on
        // count. DialogueTakeObject removes it after the last item.
        EventBus.onTakeRitualObject += TakeRitualObject;

        yield return Liza.NpcMovingForPlayer(110);

        StartCoroutine(Liza.NpcMoveToPointWithRotate(ritualPlace, "isUsingRitual"));
        // Shows each ritual object 3 s apart while Liza animates, so n objects take 3n seconds
        // before she speaks.
        foreach(var obj in ritual.allObjects)
        {
            obj.SetActive(true);
            yield return new WaitForSeconds(3f);
        }
 

        StartTalk();
        yield return SetDialogueText(Liza, isRusLanguage ? "Катя, выключи, пожалуйста, свет и закрой двери." : "Katya, turn off the lights and close the doors, please.");

        yield return ExitTalk();

        questsText[0].text = isRusLanguage ? "Выключить свет в комнате Лизы" : "Turn off the light in Lisa’s room.";
        // Step 120 asks for the light to be turned off. The story continues only when other code
        // sets step 130.
        gm.StoryStep = 120;

        yield return new WaitUntil(() => gm.StoryStep == 130);

        questsText[0].text = string.Empty;
        // Awaited so the candles are lit before Liza sits and speaks.
        yield return ritual.FiresCandles();

        Liza.SetAnim("isSittingFloor");

        StartTalk();
        yield return SetDialogueText(Liza, isRusLanguage ? "Катя не стой там... садись рядом со мной." : "Katya, don’t stand there... sit next to me.");

        yield return ExitTalk();
        gm.StoryStep = 135;

        yield return new WaitUntil(() => gm.StoryStep == 140);

        StartCoroutine(Dialogue_2());
    }

    /// <summary>
    /// Ritual scene, then the scare, the cemetery, the return to Liza's room and the ending with
    /// credits. It waits for StoryStep 150, 160, 180 and 200 from other code and sets 170 and 190
    /// itself.
    /// </summary>
    private IEnumerator Dialogue_2()
    {
        yield return new WaitForSeconds(3f);

        StartTalk();

        yield return SetDialogueText(Liza, isRusLanguage ? "Ну, что ж... начнём..." : "Well, then... let’s begin...");
        Liza.SetAnim("isUsingRitual");

        yield return Waiting(1f);

        yield return FollowRotationCam(Liza.zoomPosition);

        yield return SetDialogueText(isRusLanguage ? "Лиза взяла фотографию, посмотрела на неё, а затем печально вздохнув, начала медленно разрывать её на две половинки." : "Lisa took the photo, looked at it, then, with a sad sigh, started slowly tearing it into two pieces.");
        yield return SetDialogueText(myName, isRusLanguage ? "Лиза, что ты делаешь? Зачем ты разрываешь нашу фотографию?" : "Lisa, what are you doing? Why are you tearing up our picture?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Так надо, не мешай." : "It's necessary, don't worry.");
        yield return SetDialogueText(isRusLanguage ? "Я хотела возразить, но почему-то доверилась ей. Я просто сидела и молча наблюдала, как она разрывает нашу совместную фотографию..." : "I had wanted to protest, but something inside made me trust her instead. I sat quietly, saying nothing, and watched as she slowly tore apart our photograph together...");
        yield return SetDialogueText(isRusLanguage ? "Она осторожно взяла половинку фотографии, на которой была изображена я, и аккуратно положила её в пустую коробку." : "She carefully picked up the half of the photograph that featured me and gently placed it inside the empty box.");
        yield return SetDialogueText(isRusLanguage ? "Я уже тогда понимала, что это не простое гадание, Лиза совершает какой-то ритуал... но какой?" : "I already understood back then that this wasn’t just a simple fortune‑telling, Lisa was performing some kind of ritual… but what kind?");
        yield return Waiting(1f);
        Liza.SetAnim("isSittingFloor");
        yield return SetDialogueText(isRusLanguage ? "Она прочитала заклинание из книги, а затем закрыв глаза, начала что-то бормотать." : "She read the spell from the book, then, with her eyes closed, began murmuring something in a low voice.");

        // Plays a 7 s progress on the ritual place, then stops it before the murmuring is heard.
        yield return ritualPlace.RunProgress(isRusLanguage ? "Пытаюсь прислушаться..." : "I'm trying to hear...", 7f);
        yield return ritualPlace.StopProgress();

        yield return SetDialogueText(isRusLanguage ? "Мне удалось прислушаться, и я постепенно начала улавливать невнятное бормотание Лизы..." : "After straining to listen, I gradually began to catch fragments of Lisa’s murmured speech...");

        yield return SetDialogueText(Liza, isRusLanguage ? "(шёпотом) Катя, я изгоняю тебя... я больше не хочу, чтобы ты была в моей жизни..." : "(whisper) Katya, I’m casting you out... I don’t want you to be part of my life anymore...");
        yield return SetDialogueText(Liza, isRusLanguage ? "(шёпотом) Пожалуйста, уходи... я не хочу, чтобы ты была здесь..." : "(whisper) Please, leave... I don’t want you to be here...");
        yield return SetDialogueText(myName, isRusLanguage ? "Лиза, что происходит? Почему ты так говоришь?" : "Lisa, what’s going on? Why would you say something like that?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Я устала от тебя... я больше не хочу ощущать здесь твоё присутствие." : "I'm tired of you... I don’t want to feel your presence here anymore.");
        yield return SetDialogueText(myName, isRusLanguage ? "Я... я не понимаю..." : "I'm... I’m not getting it...");
        yield return SetDialogueText(Liza, isRusLanguage ? "Что здесь непонятного? Просто уходи и никогда не возвращайся!" : "What’s so hard to understand? Just go and don’t come back here!");
        yield return SetDialogueText(myName, isRusLanguage ? "Ч-что? Я не могу поверить, что это говоришь именно ты... Мы ведь с тобой всегда были лучшими подругами..." : "W‑what? I can’t believe you’re the one saying this… We’ve always been best friends...");
        yield return SetDialogueText(Liza, isRusLanguage ? "Да, мы с тобой были лучшими подругами, но это было до того, как тебя не стало..." : "Yes, we were best friends, but that was before you were gone...");
        yield return SetDialogueText(myName, isRusLanguage ? "Ч-что?" : "Wh‑what?");
        yield return SetDialogueText(Liza, isRusLanguage ? "Я больше не хочу с тобой разговаривать, уходи!" : "I don’t want to talk to you anymore, leave! "); 
        yield return SetDialogueText(myName, isRusLanguage ? "Лиза, ты спятила! Я сейчас же включаю свет!" : "Lisa, you lost your mind! I’m turning on the light right now!");

        yield return ExitTalk();

        yield return new WaitForSeconds(1f);

        gm.ShowTextInfo(isRusLanguage ? "Я сейчас же должна включить свет, чтобы закончить всё это..." : "I must turn on the light right now to end all this...");

        yield return new WaitUntil(() => gm.StoryStep == 150);

        StartTalk();

        yield return SetDialogueText(isRusLanguage ? "Я резко дёрнулась к выключателю, но мои пальцы без сопротивления прошли сквозь него." : "I made a sudden move toward the switch, but my fingers went right through it, encountering no resistance.");

        yield return SetDialogueText(myName, isRusLanguage ? "Что, чёрт возьми, здесь происходит? Лиза, что ты натворила?!" : "What on earth is going on here? Lisa, what have you done?!");

        yield return SetDialogueText(Liza, isRusLanguage ? "Катя, ты должна уйти... прости..." : "Katya, you must go... please, forgive me...");

        yield return ExitTalk();

        yield return new WaitForSeconds(3f);

        // The monster is moved while still inactive and activated one frame later, so its first
        // visible frame is already at playerMonsterPos.
        monster.transform.position = playerMonsterPos.position;
        monster.transform.rotation = playerMonsterPos.rotation;

        yield return null;

        monster.gameObject.SetActive(true);
        monsterLight.enabled = true;

        gm.canController = false;

        music_1.Stop();

        // A rotation speed of 600 turns the camera toward the monster's head almost at once,
        // before the scare sound and camera animation start.
        yield return StartCoroutine(FollowTowardsRotationCam(monsterHead.transform, 600));

        scrimerSound.Play();
        // The camera animator's Scrimer flag stays set for 1.3 s, then clears before the quick
        // fade.
        cameraAnim.SetBool("Scrimer", true);

        yield return new WaitForSeconds(1.3f);


        cameraAnim.SetBool("Scrimer", false);
        yield return gm.FadeOut(0.2f);

        // While the screen is dark, Liza is hidden and the player is moved to the cemetery. The
        // monster is parked at its cemetery point and hidden.
        Liza.gameObject.SetActive(false);

        player.transform.position = cemeteryPos.position;

        monster.transform.position = cemeteryMonsterPos.position;
        monster.transform.rotation = cemeteryMonsterPos.rotation;
        monster.gameObject.SetActive(false);

        monsterCompletedTarget = false;

        yield return new WaitForSeconds(3f);

        // Control comes back during the 1 s fade-in, after the 3 s wait in darkness.
        gm.canController = true;

        yield return gm.FadeIn(1f);

        music_2.Play();

        yield return new WaitUntil(() => gm.StoryStep == 160);

        StartTalk();

        // The camera turns toward the grave and zooms to 45 in parallel, while the narration shows
        // the inscription.
        StartCoroutine(FollowRotationCam(graveKate.zoomPosition));
        StartCoroutine(gm.ZoomingCam(45, 15f));
        yield return SetDialogueText(isRusLanguage ? "На могиле написано: Смирнова Катя. 26.04.2011 - 29.04.2026" : "The grave reads: Smirnova Katya. 26.04.2011 - 29.04.2026");
        yield return SetDialogueText(myName, isRusLanguage ? "Что это?" : "What’s this?");
        yield return SetDialogueText(myName, isRusLanguage ? "Почему на этой могиле написано моё имя? Неужели... я мертва?" : "Why is my name written on this grave? Could it be... am I dead?");
        yield return SetDialogueText(myName, isRusLanguage ? "Я... я не могу это принять... я должна вернуться обратно..." : "I… I just can’t wrap my head around this… I need to get back, now!");

        yield return ExitTalk();

        music_2.Stop();
        music_1.Play();

        // Step 170 hands control to other code, and the story waits for it to reach 180.
        gm.StoryStep = 170;

        yield return new WaitUntil(() => gm.StoryStep == 180);

        yield return new WaitForSeconds(5f);

        StartTalk();

        yield return SetDialogueText(myName, isRusLanguage ? "Это всё Лиза... это она отправила меня сюда..." : "It was Lisa all of it... She’s the one who sent me here...");
        yield return SetDialogueText(myName, isRusLanguage ? "Почему она предала нашу дружбу? Она считает меня монстром?" : "How could she betray our friendship like that? Does she really see me as a monster?");
        yield return SetDialogueText(myName, isRusLanguage ? "Но... вдруг она права? Что если я и есть монстр?" : "But... could it be that she speaks the truth? What if I am actually a monster?");
        yield return SetDialogueText(myName, isRusLanguage ? "Я возвращаюсь обратно, даже если это кому-то будет не по нраву." : "I’m coming back, even if some people don’t like it.");


        yield return ExitTalk();

        yield return new WaitForSeconds(3f);

        yield return gm.FadeOut(1f);

        // With the screen dark and control off, the player is put at the ritual place's
        // interaction point.
        gm.canController = false;

        yield return new WaitForSeconds(3f);

        player.transform.position = ritualPlace.positionToInteract.position;
        // The NavMeshAgent is disabled first so that the direct transform position is not
        // overridden by the agent.
        Maria.GetComponent<NavMeshAgent>().enabled = false;
        Maria.transform.position = mariaPos.position;
        yield return Maria.RotationToTarget(player.transform);

        yield return FollowTowardsRotationCam(ritualPlace.zoomPosition, 600f);

        yield return new WaitForSeconds(1f);

        yield return gm.FadeIn(1f);

        StartTalk();
        // Uses the string overload with Liza's name. Unlike the Npc overload, it does not turn the
        // camera toward Liza or rezoom, and Liza was deactivated at the cemetery transition.
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "Катя... прости... но я должна была это сделать..." : "Katya... I’m sorry... I had to do it...");
        yield return SetDialogueText(Maria, isRusLanguage ? "Лиза, ты в порядке?" : "Lisa, are you okay?");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "Не знаю... Кати больше нет... я её не слышу..." : "I do not know... Katya is no more... I can't hear her...");
        yield return SetDialogueText(Maria, isRusLanguage ? "Так и должно быть." : "It’s supposed to be this way.");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "(всхлипывает) Мам... получается, я её предала?" : "(sniffling) Mom... Did I betray her?");
        yield return SetDialogueText(Maria, isRusLanguage ? "Нет, это не так... ты поступила правильно." : "No, that’s not the case… you made the right choice.");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "Правда?" : "Really?");
        yield return SetDialogueText(Maria, isRusLanguage ? "Конечно, дорогая, мёртвые не должны быть среди живых. Наверняка она сейчас в лучшем мире." : "Yes, my dear, it’s not right for the dead to be with the living. She's probably in a better world right now.");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "Надеюсь..." : "I hope...");
        yield return SetDialogueText(Maria, isRusLanguage ? "Ну всё, милая, пора в постель. Сладких снов!" : "There you go, sweetheart, time for bed. Sweet dreams!");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "Сладких..." : "Sweet dreams...");

        yield return FollowRotationCam(ritualPlace.zoomPosition);
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "(думает) Прежде чем ложиться спать, не мешало бы затушить свечи..." : "(thinking) Before I head to bed, I really should put the candles out...");

        // Maria is hidden before the candle quest is shown, since she has said goodnight.
        Maria.gameObject.SetActive(false);

        yield return ExitTalk();

        questsText[0].text = isRusLanguage ? "Погасить свечи" : "Put out the candles.";

        // Step 190 shows the candle quest, and other code must set 200 for the final scene to
        // play.
        gm.StoryStep = 190;

        yield return new WaitUntil(() => gm.StoryStep == 200);

        questsText[0].text = string.Empty;

        StartTalk();

        yield return SetDialogueText(isRusLanguage ? "Я потянулась за свечой, но что-то холодное ударило меня по руке..." : "I reached for the candle, but something frigid lashed out, striking my hand...");
        scrimer_2Sound.Play();
        yield return SetDialogueText(monsterName, isRusLanguage ? "Не трогай!" : "Don’t touch!");
        yield return SetDialogueText(Liza.nameObject, isRusLanguage ? "А? Кто это?" : "Huh? Who’s that?");
        yield return SetDialogueText(monsterName, isRusLanguage ? "Ты ведь не думала, что сможешь так легко избавиться от меня, правда?" : "You didn't think you'd get rid of me so easily, did you?");
        music_1.Stop();
        endSound.Play();

        // FadeOut(0) cuts to black on the monster's last line, and the credits scroll after 1.5 s.
        yield return gm.FadeOut(0);

        yield return new WaitForSeconds(1.5f);

        music_2.Play();

        // The credits move up at 80 units per second for 28 s, about 2240 units in total.
        yield return MovingCredits(28f);

        music_2.Stop();

        afraidFoodSoud.Play();

        gm.ShowTextInfo("The end");

        yield return new WaitForSeconds(5f);
        // Loads build index 0 after the final 5 s on "The end".
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Activates the object and moves it toward the target at 5 units per second, turning it with a
    /// Slerp factor of 5 times the frame time. It stops and sets monsterCompletedTarget once within
    /// 0.2 units. For example, starting 10 units away takes about 2 s.
    /// </summary>
    IEnumerator MonsterMovingToTarget(Transform enemy, Transform target)
    {
        enemy.gameObject.SetActive(true);
        monsterCompletedTarget = false;
        while (!monsterCompletedTarget)
        {
            Quaternion targetRotation = Quaternion.LookRotation((target.position - enemy.transform.position).normalized);
            enemy.transform.rotation = Quaternion.Slerp(enemy.transform.rotation, targetRotation, 5f * Time.deltaTime);

            if (Vector3.Distance(enemy.transform.position, target.position) > 0.2f)
            {
                enemy.transform.position = Vector3.MoveTowards(enemy.transform.position, target.position, 5f * Time.deltaTime );
            }
            else
            {
                monsterCompletedTarget = true;
                break;
            }
            yield return null;
        }

    }

    /// <summary>
    /// Pauses with the talk panel hidden, so text from the last line does not stay on screen during
    /// the wait.
    /// </summary>
    private IEnumerator Waiting(float sec)
    {
        dialogueSystem.OpenCloseTalkPanel(false);
        yield return new WaitForSeconds(sec);
    }

    /// <summary>
    /// Turns off player control and starts the dialogue system. Each spoken segment calls this
    /// first.
    /// </summary>
    protected void StartTalk()
    {
        gm.canController = false;
        dialogueSystem.StartDialogue();
    }

    /// <summary>
    /// Zooms the camera back to 60 in parallel, closes the dialogue after 0.5 s and stops any
    /// running camera follow. Callers that yield on it wait about half a second plus one frame.
    /// </summary>
    protected IEnumerator ExitTalk()
    {
        StartCoroutine(gm.ZoomingCam(60, 10f));

        yield return new WaitForSeconds(0.5f);

        dialogueSystem.ExitDialogue();

        if(followCoroutine != null)
        {
            StopCoroutine(followCoroutine);
        }
        yield return null;
    }

    /// <summary>
    /// Line with a speaker name but no camera movement. It waits until the dialogue system finishes
    /// showing the text.
    /// </summary>
    protected IEnumerator SetDialogueText(string name, string text)
    {
        dialogueSystem.OpenCloseTalkPanel(true);
        yield return StartCoroutine(dialogueSystem.SetDialogueText(name, text));
    }

    /// <summary>
    /// Turns the camera toward the NPC's zoom point in parallel and zooms to 45 only if the current
    /// field of view is outside 30 to 50. For example, 60 after ExitTalk triggers the zoom, while
    /// 45 is left as it is. The line then waits for the dialogue system.
    /// </summary>
    protected IEnumerator SetDialogueText(Npc npc, string text)
    {
        dialogueSystem.OpenCloseTalkPanel(true);
        StartCoroutine(FollowRotationCam(npc.zoomPosition));

        if (gm.CurrentCamera().Lens.FieldOfView > 50f || gm.CurrentCamera().Lens.FieldOfView < 30f)
        {
            StartCoroutine(gm.ZoomingCam(45f, 15f));
        }

        yield return StartCoroutine(dialogueSystem.SetDialogueText(npc.nameObject, text));
    }

    /// <summary>
    /// Narration line with no speaker name and no camera movement.
    /// </summary>
    protected IEnumerator SetDialogueText(string text)
    {
        dialogueSystem.OpenCloseTalkPanel(true);
        yield return StartCoroutine(dialogueSystem.SetDialogueText(text));
    }

    /// <summary>
    /// Stops the previous follow and stores the new one, then waits until gm's follow coroutine
    /// ends. Callers either yield on it to wait for the turn or start it to run alongside. The
    /// default speed is 2.
    /// </summary>
    public IEnumerator FollowRotationCam(Transform pos, float rotationSpeed = 2f)
    {
        if (followCoroutine != null)
        {
            StopCoroutine(followCoroutine);
        }
        yield return followCoroutine = StartCoroutine(gm.FollowRotationCam(pos, rotationSpeed));
        yield return null;
    }

    /// <summary>
    /// Same handle handling as FollowRotationCam but uses gm's FollowTowardsRotationCam. The
    /// default speed is 30, and callers pass 600 for a near-instant turn.
    /// </summary>
    public IEnumerator FollowTowardsRotationCam(Transform pos, float rotationSpeed = 30f)
    {
        if (followCoroutine != null)
        {
            StopCoroutine(followCoroutine);
        }
        yield return followCoroutine = StartCoroutine(gm.FollowTowardsRotationCam(pos, rotationSpeed));
        yield return null;
    }

    /// <summary>
    /// Runs while the remaining time is zero or more, moving the credits text up 80 units per
    /// second each frame.
    /// </summary>
    IEnumerator MovingCredits(float sec)
    {
        while (sec >= 0)
        {
            sec -= Time.deltaTime;
            creditsText.transform.Translate(Vector3.up * 80f * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Sets the title, waits 5 s, fades the second text in over 1 s, waits 4.5 s and fades the
    /// title in over 1 s. After 4 s more it fades both out over 2 s together, about 17.5 s in all.
    /// </summary>
    IEnumerator ShowTitleRoutine()
    {
        titleText.text = isRusLanguage ? "Ритуал для Кати" : "Ritual for Katya";

        yield return new WaitForSeconds(5f);

        yield return FadeCoroutine(mabyText, 1f);

        yield return new WaitForSeconds(4.5f);

        yield return FadeCoroutine(titleText, 1f);

        yield return new WaitForSeconds(4f);
        StartCoroutine(FadeCoroutine(mabyText, 0f, 2f));
        StartCoroutine(FadeCoroutine(titleText, 0f, 2f));
    }

    /// <summary>
    /// Fades from the text's current alpha to endAlpha over duration seconds, keeping the RGB
    /// captured at the start. For example, going from 0 to 1 over 1 s gives about 0.5 at half a
    /// second.
    /// </summary>
    private IEnumerator FadeCoroutine(TMP_Text originalText, float endAlpha, float duration = 1f)
    {
        Color originalColor = originalText.color;
        float startAlpha = originalColor.a;
        float timeElapsed = 0f;

        while (timeElapsed < duration)
        {
            float currentAlpha = Mathf.Lerp(startAlpha, endAlpha, timeElapsed / duration);
            originalText.color = new Color(originalColor.r, originalColor.g, originalColor.b, currentAlpha);
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        // The loop exits with its last alpha short of the target, and with zero duration it never
        // runs at all, so this line sets the exact endAlpha.
        originalText.color = new Color(originalColor.r, originalColor.g, originalColor.b, endAlpha);
    }
}
