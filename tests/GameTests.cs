using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The Unity stand-in's scene is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's pieces on the stand-in's player loop, in the game's own scene (managers, player) as the example builds it.
public class GameTests
{
    private readonly KatyaScene scene = new(rus: false);

    public GameTests()
    {
        EventBus.onTakeRitualObject = null;
    }

    private static void AssertTurned(Transform transform, float degrees) =>
        Assert.True(Quaternion.Angle(transform.rotation, Quaternion.Euler(0, degrees, 0)) < 0.1f, $"not turned to {degrees}");

    [Fact]
    public void DoorOpensToItsAngleOverFramesAndCloses()
    {
        var door = scene.Item<Door>("Door", 0, 0, "Door", "Дверь");
        scene.Run(0.1f);

        door.Interact();
        scene.Run(0.2f);
        door.Interact();
        Assert.InRange(Quaternion.Angle(door.transform.rotation, Quaternion.identity), 25f, 35f);
        scene.Run(1f);
        AssertTurned(door.transform, -120);

        door.CloseDoor();
        door.OpenDoor();
        scene.Run(1f);
        AssertTurned(door.transform, 0);

        door.OpenDoor();
        scene.Run(1f);
        AssertTurned(door.transform, -120);
    }

    [Fact]
    public void WardrobeAndDrawerOpenAndCloseOnInteract()
    {
        var wardrobe = scene.Item<DoorMini>("Wardrobe", 0, 0, "Wardrobe", "Шкаф");
        var drawer = scene.Item<Drawer>("Drawer", 2, 0, "Drawer", "Выдвижной ящик");
        scene.Run(0.1f);
        Assert.Equal("Drawer", drawer.nameObject);

        wardrobe.Interact();
        drawer.Interact();
        scene.Run(1f);
        AssertTurned(wardrobe.transform, -120);
        Assert.Equal(1.3f, drawer.transform.localPosition.x, 3);

        wardrobe.Interact();
        drawer.Interact();
        scene.Run(1f);
        AssertTurned(wardrobe.transform, 0);
        Assert.Equal(2f, drawer.transform.localPosition.x, 3);
    }

    [Fact]
    public void NpcWalksToAnInteractableAndFacesItInTheGivenAnimation()
    {
        var liza = scene.Person("Liza", 0, 0, "Lisa", "Лиза");
        var sink = scene.Item<Sink>("Sink", 5, 3, "Sink", "Раковина");
        scene.Run(0.1f);

        liza.StartCoroutine(liza.NpcMoveToPointWithRotate(sink, "isWashing"));
        scene.Run(1f);
        Assert.True(liza.anim.GetBool("isWalk"));
        scene.Run(3f);

        Assert.InRange(Vector3.Distance(liza.transform.position, sink.positionToInteract.position), 0f, 0.1f);
        Assert.True(Vector3.Angle(liza.transform.forward, sink.transform.position - liza.transform.position) < 0.5f);
        Assert.True(liza.anim.GetBool("isWashing"));
        Assert.False(liza.anim.GetBool("isWalk"));
    }

    [Fact]
    public void NpcFollowsThePlayerUntilTheStoryStep()
    {
        var liza = scene.Person("Liza", 0, 0, "Lisa", "Лиза");
        scene.Run(0.1f);
        scene.player.transform.position = new Vector3(10, 0, 0);

        liza.StartCoroutine(liza.NpcMovingForPlayer(50));
        scene.Run(5f);
        Assert.InRange(Vector3.Distance(liza.transform.position, scene.player.transform.position), 0f, 1.5f);

        scene.gm.StoryStep = 50;
        scene.Run(1f);
        Vector3 stopped = liza.transform.position;
        scene.player.transform.position = new Vector3(30, 0, 0);
        scene.Run(3f);
        Assert.Equal(stopped, liza.transform.position);
        Assert.False(liza.anim.GetBool("isWalk"));
    }

    [Fact]
    public void NpcLooksAtATargetUntilItStops()
    {
        var maria = scene.Person("Maria", 0, 0, "Maria", "Мария");
        var target = scene.Point("Target", 3, 4);
        var anim = maria.GetComponent<Animator>();
        scene.Run(0.1f);

        maria.LookToTarget(target);
        scene.Run(0.1f);
        Assert.Equal(1f, anim.lookAtWeight);
        Assert.Equal(target.position, anim.lookAtPosition);

        maria.StopLookToTarget();
        scene.Run(0.1f);
        Assert.Equal(0f, anim.lookAtWeight);
    }

    [Fact]
    public void InteractableMovesTheStoryOnOnlyAtItsStepsAndRaisesTheTakeEvent()
    {
        var lightSwitch = scene.Item<Interactable>("LightSwitch", 0, 0, "Light switch", "Выключатель", 120, 130, 140, 150);
        var taken = new List<Interactable>();
        EventBus.onTakeRitualObject = taken.Add;
        scene.Run(0.1f);

        foreach (var (step, next) in new[] { (100, 100), (120, 130), (130, 130), (140, 150) })
        {
            scene.gm.StoryStep = step;
            lightSwitch.Interact();
            Assert.Equal(next, scene.gm.StoryStep);
        }
        Assert.Equal(new[] { lightSwitch, lightSwitch, lightSwitch, lightSwitch }, taken);
    }

    [Fact]
    public void BusySinkDoesNothing()
    {
        var sink = scene.Item<Sink>("Sink", 0, 0, "Sink", "Раковина", 0, 20);
        int taken = 0;
        EventBus.onTakeRitualObject = _ => taken++;
        scene.Run(0.1f);

        sink.isBusy = true;
        sink.Interact();
        Assert.Equal((0, 0), (scene.gm.StoryStep, taken));

        sink.isBusy = false;
        sink.Interact();
        Assert.Equal((20, 1), (scene.gm.StoryStep, taken));
    }

    [Fact]
    public void PlayerInteractsWithTheSelectedObjectOnlyWithControl()
    {
        var plate = scene.Item<PlateForKate>("KatyaPlate", 0, 0, "My plate", "Моя тарелка", 20, 30);
        scene.Run(0.1f);
        scene.gm.StoryStep = 20;
        scene.player.selectedObject = plate;

        scene.gm.canController = false;
        scene.player.InteractWithSelected();
        Assert.Equal(20, scene.gm.StoryStep);

        scene.gm.canController = true;
        scene.player.InteractWithSelected();
        Assert.Equal(30, scene.gm.StoryStep);
    }
}
