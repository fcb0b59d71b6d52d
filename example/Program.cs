/*
 * Drives the game frame by frame and prints what happened. Build runs once here and again on every
 * scene load, while RunUntil steps frames until a condition holds and fails after 3000. The card
 * is played through the mouse position, the click handler and a button press. Then a second graph
 * runs with the chosen seed, and its texture is printed at every third pixel.
 */
using System;
using System.Collections.Generic;
using SyveZo;
using SyveZo.ScriptGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game in the engine stand-in: builds the first level, lets the hand draw, plays a card
/// as a player would (mouse over the controller's near side, click the card, press to confirm),
/// then runs the room-map graph and prints its texture.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The first argument, parsed as an int, seeds the room map; without one the seed is 1.
        int seed = args.Length > 0 ? int.Parse(args[0]) : 1;
        var scene = new LevelScene();
        // Subscribed before the first Build so that each later load, such as LoadNextLevel,
        // rebuilds the scene.
        SceneManager.sceneLoaded += (loaded, mode) => scene.Build();
        scene.Build();

        RunUntil(() => scene.hand.cardsInHand.Count == scene.startingCards.Count && !scene.gameManager.isAnimatingCard);
        Console.WriteLine("Hand: " + scene.hand.cardsInHand.Count + " cards, free card slot filled: " + (scene.hand.cardsAll.Count > scene.hand.cardsInHand.Count));
        Console.WriteLine("Before the card: player at " + scene.player.transform.position + ", health " + scene.gameManager.health);

        GameObject card = scene.hand.cardsInHand[0];
        Console.WriteLine("Playing '" + card.GetComponent<CardDisplay>().card.name + "'");
        // Over the controller's z -1 side, 0.5 in from its edge.
        Input.mousePosition = scene.ControllerPoint(0.2f, -0.5f);
        card.GetComponent<CardDisplay>().OnPointerClick(new PointerEventData(null));
        Engine.RunFrame();
        // Held for one frame, then released.
        Input.SetMouseButton(0, true);
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        // The card object compares equal to null once it has been destroyed.
        RunUntil(() => !scene.guide.playerIsMoving && card == null);
        Console.WriteLine("After the card: player at " + scene.player.transform.position + ", health " + scene.gameManager.health + ", cards in hand " + scene.hand.cardsInHand.Count);

        var runner = new GameObject("RoomMapRunner").AddComponent<ScriptGraphRunner>();
        runner.graph = RoomMapGraph.Build(RoomMapGraph.Settings());
        runner.SetStaticSeed(seed);
        TextureData texture = null;
        // Subscribed before RunAsync. The run waits for the frame's Start calls, so one frame
        // yields the texture.
        runner.OnProcessed += outputs => texture = (TextureData)outputs["Texture"];
        runner.RunAsync();
        Engine.RunFrame();
        Console.WriteLine("Room map, seed " + seed + " (. room, # exit, i point of interest, B boss, t test room):");
        Console.Write(RoomMapGraph.ToText(texture, 3));
        return 0;
    }

    private static void RunUntil(Func<bool> done)
    {
        for (int frame = 0; frame < 3000 && !done(); frame++)
        {
            Engine.RunFrame();
        }
        if (!done())
        {
            throw new TimeoutException("The game did not get there in 3000 frames.");
        }
    }
}
