using System;
using System.Collections.Generic;
using SyveZo.ScriptGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine and fails on any error or exception the game logs.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> errors = new List<string>();
    protected readonly List<string> log = new List<string>();

    protected GameTest()
    {
        Engine.Reset();
        Screen.width = 1920;
        Screen.height = 1080;
        Application.logMessageReceived += (message, stack, type) =>
        {
            log.Add(message);
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(message + "\n" + stack);
            }
        };
    }

    public virtual void Dispose()
    {
        var found = new List<string>(errors);
        Engine.Reset();
        Assert.True(found.Count == 0, string.Join("\n", found));
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    protected static void RunUntil(Func<bool> done, int maxFrames = 3000)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++)
        {
            Engine.RunFrame();
        }
        Assert.True(done(), "not reached in " + maxFrames + " frames");
    }

    /// <summary>
    /// Runs a graph through a ScriptGraphRunner with a static seed and returns its named outputs.
    /// </summary>
    protected static IReadOnlyDictionary<string, object> Run(Graph graph, int seed = 1)
    {
        var runner = new GameObject("Runner").AddComponent<ScriptGraphRunner>();
        runner.graph = graph;
        runner.SetStaticSeed(seed);
        IReadOnlyDictionary<string, object> result = null;
        runner.OnProcessed += output => result = output;
        runner.RunAsync();
        Engine.RunFrame();
        return result;
    }

    /// <summary>
    /// The first level, its hand drawn; a scene load builds the scene anew, as the editor's scenes would.
    /// </summary>
    protected static LevelScene StartLevel(Action<LevelScene> arrange = null)
    {
        var scene = new LevelScene();
        SceneManager.sceneLoaded += (loaded, mode) => scene.Build();
        scene.Build();
        arrange?.Invoke(scene);
        WaitForHand(scene);
        return scene;
    }

    /// <summary>
    /// Runs frames until the level's starting hand is drawn and every card can be clicked.
    /// </summary>
    protected static void WaitForHand(LevelScene scene)
    {
        RunUntil(() => scene.hand.cardsInHand.Count == scene.startingCards.Count && scene.hand.cardsAll.TrueForAll(c => c.GetComponent<CardDisplay>().cardIsClickable));
    }

    protected static void Click(GameObject card)
    {
        card.GetComponent<CardDisplay>().OnPointerClick(new PointerEventData(null));
    }

    /// <summary>
    /// Plays a card as a player does: the mouse over a side of the controller (its near side
    /// keeps the card's directions) and a click on the card, then a press to confirm and the walk.
    /// </summary>
    protected static void Play(LevelScene scene, GameObject card, float mouseX = 0.2f, float mouseZ = -0.5f)
    {
        Pick(scene, card, mouseX, mouseZ);
        Confirm(scene);
        RunUntil(() => !scene.hand.cardsAll.Contains(card));
    }

    protected static void Pick(LevelScene scene, GameObject card, float mouseX = 0.2f, float mouseZ = -0.5f)
    {
        Input.mousePosition = scene.ControllerPoint(mouseX, mouseZ);
        Click(card);
        Engine.RunFrame();
    }

    protected static void Confirm(LevelScene scene)
    {
        Input.SetMouseButton(0, true);
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        RunUntil(() => !scene.guide.playerIsMoving && scene.guide.currentStage == PlayerGuide.TurnStages.CardPick);
    }

    /// <summary>
    /// The free card, once its slot holds one ready to play.
    /// </summary>
    protected static GameObject FreeCard(LevelScene scene)
    {
        RunUntil(() => scene.hand.cardsAll.Exists(c => !scene.hand.cardsInHand.Contains(c)) && !scene.gameManager.isAnimatingCard);
        return scene.hand.cardsAll.Find(c => !scene.hand.cardsInHand.Contains(c));
    }

    protected static GameObject CardIn(LevelScene scene, CardGame.Card card)
    {
        return scene.hand.cardsInHand.Find(c => c.GetComponent<CardDisplay>().card == card);
    }
}
