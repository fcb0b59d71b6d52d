/*
 * Most tests start through StartWith, which deals a single chosen card and lets a callback edit
 * the board. They then play the card through Pick and Confirm or through Play, which also takes a
 * mouse offset, and check the player's final position, the health, the hand and the loaded scene.
 * Blocks are keyed by position in scene.blocks at y = 0, so the player stands at y = 1. The player
 * starts at (0, 1, 1), as the cancel test confirms.
 */
using CardGame;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a movement card: the path, the walk over the board, and leaving the level.
/// </summary>
public class PlayCardTests : GameTest
{
    /// <summary>
    /// The block at (x, 0, z) is removed and the prefab is placed in its grid slot. The optional
    /// tag marks it as an exit portal or a ladder.
    /// </summary>
    private static void Replace(LevelScene scene, GameObject prefab, int x, int z, string tag = null)
    {
        Object.Destroy(scene.blocks[new Vector3(x, 0, z)]);
        var block = scene.PlaceBlock(prefab, x, 0, z);
        if (tag != null)
        {
            block.tag = tag;
        }
    }

    /// <summary>
    /// F is held for exactly one frame and then released.
    /// </summary>
    private static void PressF()
    {
        Input.SetKey(KeyCode.F, true);
        Engine.RunFrame();
        Input.SetKey(KeyCode.F, false);
    }

    private static void Remove(LevelScene scene, int x, int z)
    {
        Object.Destroy(scene.blocks[new Vector3(x, 0, z)]);
    }

    /// <summary>
    /// The card is written to both the game manager and the scene so that it is the only starting
    /// card. The board callback runs last, on the default board.
    /// </summary>
    private static LevelScene StartWith(System.Func<LevelScene, Card> card, System.Action<LevelScene> board = null)
    {
        return StartLevel(scene =>
        {
            scene.gameManager.startingCards = new System.Collections.Generic.List<Card> { card(scene) };
            scene.startingCards = scene.gameManager.startingCards;
            scene.worldCollider.m_LayerMask = 0;
            board?.Invoke(scene);
        });
    }

    [Fact]
    public void PlayedCardWalksThePlayerThenIsDiscardedAndTheTurnEnds()
    {
        var scene = StartLevel();
        GameObject card = CardIn(scene, scene.step);
        float colliderZ = scene.worldCollider.transform.position.z;

        // The step card moves the player two tiles forward, from z = 1 to z = 3, at no health
        // cost. It then leaves the hand with no redraw, and the world collider moves forward by
        // more than 2.5.
        Play(scene, card);
        RunUntil(() => card == null && !scene.worldCollider.m_Moving);

        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
        Assert.DoesNotContain(card, scene.hand.cardsInHand);
        Assert.Equal(2, scene.hand.cardsInHand.Count);
        Assert.True(scene.worldCollider.transform.position.z > colliderZ + 2.5f);
        Assert.Contains("Player is moving!", scene.guide.playerIsMoving ? "" : string.Join("\n", log));
    }

    [Theory]
    [InlineData("PortalExitLeft", -2, "Level_Basic")]
    [InlineData("PortalExitRight", 2, "Level_Hard")]
    public void ExitPortalLeadsToTheNodeOnItsSideAndContinueLoadsItsLevel(string portal, int nextX, string nextScene)
    {
        var scene = StartLevel(s =>
        {
            // The block two tiles ahead becomes an exit portal, and its name chooses the side it
            // leads to.
            Replace(s, s.portalPrefab, 0, 3, "ExitPortal");
            s.blocks[new Vector3(0, 0, 3)].name = portal;
        });
        GameStateManager state = scene.state;

        Play(scene, CardIn(scene, scene.step));
        Engine.RunFrame();

        Assert.True(scene.guide.atExitPortal);
        // Landing on the portal moves the current map location to the node on that side: (-2, 3)
        // on the left, (2, 3) on the right.
        Assert.Equal(new Vector2Int(nextX, 3), state.currentLevel.location);
        Assert.True(scene.rewardScreen.activeSelf);

        // Continue loads the next level. The same GameStateManager instance survives the load,
        // with its five-node map and current location unchanged.
        scene.rewardScreen.GetComponent<Reward>().OnContinueClicked();
        Frames(2);

        Assert.Equal(nextScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(state == GameStateManager.instance && state != null);
        Assert.Equal(5, state.mapObjects.Count);
        Assert.Equal(new Vector2Int(nextX, 3), state.currentLevel.location);
        Assert.False(scene.rewardScreen.activeSelf);
        Assert.Contains(log, line => line.StartsWith("We are already in a game with an existing map with 5 items"));
    }

    [Fact]
    public void RightPortalsFromTheStartLeadThroughTheHardLevelToTheBossLevel()
    {
        var scene = StartLevel();
        foreach (var next in new[] { "Level_Hard", "Level_Boss" })
        {
            // Each loaded level needs its hand dealt before the board is edited and a card is
            // played.
            WaitForHand(scene);
            Replace(scene, scene.portalPrefab, 0, 3, "ExitPortal");
            scene.blocks[new Vector3(0, 0, 3)].name = "PortalExitRight";

            Play(scene, CardIn(scene, scene.step));
            Engine.RunFrame();
            scene.rewardScreen.GetComponent<Reward>().OnContinueClicked();
            Frames(2);

            // Going right from the start reaches the hard node at (2, 3), whose only exit is the
            // boss.
            Assert.Equal(next, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void PlainCardStumblesAgainstAWallAndLosesHealth()
    {
        // With a wall two tiles ahead, the step card stops one tile short at z = 2 and costs one
        // health. The preview shows an invalid marker.
        var scene = StartWith(s => s.step, s => Replace(s, s.wallPrefab, 0, 3));

        Pick(scene, scene.hand.cardsInHand[0]);
        Assert.Contains(GameObject.FindGameObjectsWithTag("Untagged"), m => m.name.StartsWith("InvalidMarker"));
        Confirm(scene);

        Assert.Equal(new Vector3(0, 1, 2), scene.player.transform.position);
        Assert.Equal(9, scene.gameManager.health);
    }

    [Fact]
    public void SturdyCardStopsAtAWallWithoutMarkerOrLoss()
    {
        // The brace card stops at the same tile with no marker and no health loss.
        var scene = StartWith(s => s.brace, s => Replace(s, s.wallPrefab, 0, 3));
        Pick(scene, scene.hand.cardsInHand[0]);

        Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Untagged"), m => m.name.StartsWith("InvalidMarker"));

        Confirm(scene);

        Assert.Equal(new Vector3(0, 1, 2), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void ClimbCardClimbsOntoAWall()
    {
        // The climber ends on top of the wall tile at (0, 3, 3).
        var scene = StartWith(s => s.climber, s => Replace(s, s.wallPrefab, 0, 3));

        Play(scene, scene.hand.cardsInHand[0]);

        Assert.Equal(new Vector3(0, 3, 3), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void ClimbCardClimbsOverAThinWallAndDropsBehindIt()
    {
        var scene = StartWith(s => s.climber, s =>
        {
            // This fence is added on top of the floor block and does not replace it. Its collider
            // is only 0.1 deep and sits near the front edge of tile z = 3, so after climbing the
            // player lands on that tile's floor at y = 1.
            var fence = Object.Instantiate(s.wallPrefab, new Vector3(0, 0, 3), Quaternion.identity).GetComponent<BoxCollider>();
            fence.size = new Vector3(1, 4, 0.1f);
            fence.center = new Vector3(0, 2, -0.45f);
        });

        Play(scene, scene.hand.cardsInHand[0]);

        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void LadderIsClimbedAndSteppedOver()
    {
        // Three forward steps with a ladder at z = 3 end one tile past it, at z = 4, at no health
        // cost.
        var scene = StartWith(s => LevelScene.NewCard("Three Steps", null, false, false, false, Direction.Up, Direction.Up, Direction.Up), s => Replace(s, s.wallPrefab, 0, 3, "Ladder"));

        Play(scene, scene.hand.cardsInHand[0]);

        Assert.Equal(new Vector3(0, 1, 4), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void LadderApproachedFromTheSideIsSteppedOverAlongTheFacing()
    {
        // Two steps to the right with a ladder at x = 1 end at x = 2 on the same row.
        var scene = StartWith(s => LevelScene.NewCard("Two Right", null, false, false, false, Direction.Right, Direction.Right), s => Replace(s, s.wallPrefab, 1, 1, "Ladder"));

        Play(scene, scene.hand.cardsInHand[0]);

        Assert.Equal(new Vector3(2, 1, 1), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void JumpCardCrossesAGap()
    {
        // The floor at z = 2 and z = 3 is removed, and the leap lands on z = 4.
        var scene = StartWith(s => s.leap, s =>
        {
            Remove(s, 0, 2);
            Remove(s, 0, 3);
        });

        Play(scene, scene.hand.cardsInHand[0]);

        Assert.Equal(new Vector3(0, 1, 4), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void SteppingOffTheBoardFallsAndRespawnsOnTheLastSpawnWalkedOver()
    {
        var scene = StartWith(s => LevelScene.NewCard("Step", null, false, false, false, Direction.Up, Direction.Up), s =>
        {
            // Tile z = 3 is marked as a spawn and tile z = 5 is removed. The first play ends on
            // the spawn.
            s.blocks[new Vector3(0, 0, 3)].GetComponent<Cube>().isSpawn = true;
            Remove(s, 0, 5);
        });
        GameObject card = scene.hand.cardsInHand[0];
        Play(scene, card);
        RunUntil(() => card == null);
        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);

        // Each free card moves one tile, from z = 3 to 4 and then onto the missing tile at 5. The
        // 200 frames cover the fall and the respawn at z = 3, which costs one health.
        Play(scene, FreeCard(scene));
        Play(scene, FreeCard(scene));
        Frames(200);

        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);
        Assert.Equal(9, scene.gameManager.health);
    }

    /// <summary>
    /// The mouse offset from the controller picks the direction of the two-step card. x = 0.5 goes
    /// right to x = 2, x = -0.5 goes left to x = -2, z = 0.5 goes back to z = -1, and z = -0.5
    /// keeps the forward path to z = 3.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 0.2f, 2, 1)]
    [InlineData(-0.5f, 0.2f, -2, 1)]
    [InlineData(0.2f, 0.5f, 0, -1)]
    [InlineData(0.3f, -0.5f, 0, 3)]
    public void MouseSideOfTheControllerTurnsThePath(float mouseX, float mouseZ, int x, int z)
    {
        // The extra block at z = -1 gives the backward case ground to land on.
        var scene = StartWith(s => s.step, s => s.PlaceBlock(s.blockPrefab, 0, 0, -1));

        Play(scene, scene.hand.cardsInHand[0], mouseX, mouseZ);

        Assert.Equal(new Vector3(x, 1, z), scene.player.transform.position);
    }

    [Fact]
    public void SecondCardOnTheSameMouseSideChecksWallsAlongItsTurnedPath()
    {
        var scene = StartWith(s => s.freeCard, s => Replace(s, s.wallPrefab, -2, 1));

        // The first free card, turned left, moves one tile to x = -1.
        Play(scene, scene.hand.cardsInHand[0], -0.5f, 0.2f);
        Assert.Equal(new Vector3(-1, 1, 1), scene.player.transform.position);

        // The second card on the same side heads into the wall at x = -2, stays at x = -1 and
        // loses one health, so the wall check follows the turned path.
        Play(scene, FreeCard(scene), -0.5f, 0.2f);

        Assert.Equal(new Vector3(-1, 1, 1), scene.player.transform.position);
        Assert.Equal(9, scene.gameManager.health);
    }

    [Fact]
    public void FMirrorsThePathAndRotateTurnsIt()
    {
        var scene = StartWith(s => s.turn);
        Pick(scene, scene.hand.cardsInHand[0]);
        // Mirroring the turn card sends it up and then left, ending at (-1, 1, 2).
        PressF();
        Confirm(scene);
        Assert.Equal(new Vector3(-1, 1, 2), scene.player.transform.position);

        Pick(scene, FreeCard(scene));
        scene.guide.RotateMovementRight();
        Confirm(scene);
        Assert.Equal(new Vector3(0, 1, 2), scene.player.transform.position);

        Pick(scene, FreeCard(scene));
        scene.guide.RotateMovementLeft();
        Confirm(scene);
        Assert.Equal(new Vector3(-1, 1, 2), scene.player.transform.position);
    }

    [Fact]
    public void FlippedStepBackFacesTheWayItGoes()
    {
        // Mirrored, the path goes up, left and then down, back to (-1, 1, 1). The wall at (-1, 3)
        // is where a last step going forward from (-1, 2) would land, so full health shows the
        // step went down.
        var scene = StartWith(s => LevelScene.NewCard("U Turn", null, false, false, false, Direction.Up, Direction.Right, Direction.Down), s => Replace(s, s.wallPrefab, -1, 3));
        Pick(scene, scene.hand.cardsInHand[0]);
        PressF();
        Confirm(scene);

        Assert.Equal(new Vector3(-1, 1, 1), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void ClickOnAnotherCardDuringAPreviewIsIgnored()
    {
        var scene = StartWith(s => LevelScene.NewCard("Two Right", null, false, false, false, Direction.Right, Direction.Right));
        GameObject card = scene.hand.cardsInHand[0];
        GameObject free = FreeCard(scene);

        Pick(scene, card);
        // A click on the free card during the preview is ignored: confirming still plays the first
        // card, and the free card stays.
        Click(free);
        Engine.RunFrame();
        Confirm(scene);
        RunUntil(() => card == null);

        Assert.Equal(new Vector3(2, 1, 1), scene.player.transform.position);
        Assert.Contains(free, scene.hand.cardsAll);
    }

    [Fact]
    public void RightClickCancelsUnlessLockedIn()
    {
        var scene = StartWith(s => s.step);
        GameObject card = scene.hand.cardsInHand[0];
        float colliderZ = scene.worldCollider.transform.position.z;

        // While lockedIn is set, a right click leaves the stage at rotation pick.
        scene.gameManager.lockedIn = true;
        Pick(scene, card);
        Input.SetMouseButton(1, true);
        Engine.RunFrame();
        Input.SetMouseButton(1, false);
        Assert.Equal(PlayerGuide.TurnStages.RoationPick, scene.guide.currentStage);

        scene.gameManager.lockedIn = false;
        // Once unlocked, holding the right button returns to card pick. The player has not moved,
        // the card is back in hand and the world collider has not advanced.
        Input.SetMouseButton(1, true);
        Frames(30);

        Assert.Equal(PlayerGuide.TurnStages.CardPick, scene.guide.currentStage);
        Assert.Equal(new Vector3(0, 1, 1), scene.player.transform.position);
        Assert.Contains(card, scene.hand.cardsInHand);
        Assert.Equal(colliderZ, scene.worldCollider.transform.position.z);
    }
}
