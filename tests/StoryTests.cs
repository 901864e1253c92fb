using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

// The whole scene as the example builds it, played from example/playthrough.txt.
public class StoryTests
{
    private static readonly string[] playthrough = File.ReadAllLines("playthrough.txt");

    private static (KatyaScene scene, string output) Play(bool rus, IEnumerable<string> actions)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        var scene = new KatyaScene(rus).BuildStory();
        scene.Play(new StringReader(string.Join("\n", actions)));
        return (scene, output.ToString());
    }

    [Fact]
    public void PlaythroughReachesTheEndOfTheStory()
    {
        var (scene, output) = Play(rus: false, playthrough);

        Assert.Equal(0, SceneManager.loadedScene);
        Assert.All(scene.questsText, quest => Assert.Empty(quest.text));
        Assert.EndsWith("Info: The end\n(the scene has ended: scene 0 is loaded)\n", output);
    }

    [Fact]
    public void RussianNamesMatchWhatTheStoryCompares()
    {
        var (scene, output) = Play(rus: true, playthrough);

        Assert.All(scene.questsText, quest => Assert.Empty(quest.text));
        Assert.Contains("Speaker: Лиза\nDialogue: О, посмотри, здесь как раз 5 свечей. То, что надо.", output);
        foreach (string speaker in new[] { "Я", "Мария", "Матвей", "Жуткий голос" })
            Assert.Contains("Speaker: " + speaker + "\n", output);
    }

    [Fact]
    public void TakingRitualObjectsClearsTheirQuestsAndTheLastMovesTheStoryOn()
    {
        int matches = Array.IndexOf(playthrough, "Matches");
        var (scene, _) = Play(rus: false, playthrough.Take(matches + 1));
        Assert.Equal(new[] { "Candles", "A photo of Lisa and me", "", "Empty box" }, scene.questsText.Select(quest => quest.text));
        Assert.Equal(100, scene.gm.StoryStep);

        scene.Play(new StringReader(string.Join("\n", playthrough.Skip(matches + 1).Take(3))));
        Assert.All(scene.questsText, quest => Assert.Empty(quest.text));
        Assert.Equal(105, scene.gm.StoryStep);
    }
}
