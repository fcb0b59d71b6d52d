/*
 * Each test builds a LevelScene, usually through StartLevel, which deals three starting cards. It
 * then calls the hand's methods and advances the engine with Engine.RunFrame, Frames or RunUntil,
 * and checks card positions, tilts, clickability and the game manager's isAnimatingCard flag. The
 * three static helpers are shared: Tilt feeds AssertFan, and Draw waits out each card's animation
 * so the fan it leaves is settled before AssertFan reads it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The hand of cards: drawing, fanning, discarding, the free card, and a card's path preview.
/// </summary>
public class HandTests : GameTest
{
    /// <summary>
    /// World position that every fan offset in AssertFan is added to. The arrival check for the
    /// starting cards also uses its x.
    /// </summary>
    private static readonly Vector3 Hand = new Vector3(10000, -300, 0);

    /// <summary>
    /// Euler angles come back in the range 0 to 360, so anything above 180 is shifted down by 360.
    /// For example, 357 becomes -3 while 3 stays 3, which lets right-leaning cards be compared
    /// against negative tilts.
    /// </summary>
    private static float Tilt(GameObject card)
    {
        float z = card.transform.eulerAngles.z;
        return z > 180 ? z - 360 : z;
    }

    /// <summary>
    /// The card count is checked first, so a missing or extra card fails before any index is read.
    /// Each tuple is an offset from Hand plus a tilt in degrees, matched in hand order; positions
    /// must be within 0.001 units and tilts within three decimals.
    /// </summary>
    private static void AssertFan(LevelScene scene, params (float x, float y, float z, float tilt)[] expected)
    {
        Assert.Equal(expected.Length, scene.hand.cardsInHand.Count);
        for (int i = 0; i < expected.Length; i++)
        {
            Vector3 position = scene.hand.cardsInHand[i].transform.position;
            Assert.True(Vector3.Distance(Hand + new Vector3(expected[i].x, expected[i].y, expected[i].z), position) < 0.001f, "card " + i + " at " + position);
            Assert.Equal(expected[i].tilt, Tilt(scene.hand.cardsInHand[i]), 3);
        }
    }

    /// <summary>
    /// Each draw is followed by a wait for isAnimatingCard to clear, so the next draw starts from a
    /// settled hand rather than queuing behind a card in flight.
    /// </summary>
    private static void Draw(LevelScene scene, int count)
    {
        for (int i = 0; i < count; i++)
        {
            scene.hand.Draw(scene.step);
            RunUntil(() => !scene.gameManager.isAnimatingCard);
        }
    }

    [Fact]
    public void DrawnCardsArePlayedByAClickOnlyWhileClickable()
    {
        var scene = StartLevel();
        GameObject card = CardIn(scene, scene.step);

        // While cardIsClickable is false, a click followed by a frame must leave the guide waiting
        // for a card pick.
        card.GetComponent<CardDisplay>().cardIsClickable = false;
        Click(card);
        Engine.RunFrame();
        Assert.Equal(PlayerGuide.TurnStages.CardPick, scene.guide.currentStage);

        card.GetComponent<CardDisplay>().cardIsClickable = true;
        Pick(scene, card);
        Assert.Equal(PlayerGuide.TurnStages.RoationPick, scene.guide.currentStage);
        // The log line shows that the click went on to build the card's movement and did not just
        // change the stage.
        Assert.Contains("Creating movement", log);
    }

    [Fact]
    public void StartingCardsComeInOneAfterAnotherAndTurnClickableTogether()
    {
        var scene = new LevelScene();
        scene.Build();
        var counts = new List<int>();
        // The loop stops once three cards are in hand and all are clickable, or after 500 frames,
        // so a stuck animation fails the asserts instead of hanging the run.
        for (int frame = 0; frame < 500 && (scene.hand.cardsInHand.Count < 3 || !scene.hand.cardsInHand.All(c => c.GetComponent<CardDisplay>().cardIsClickable)); frame++)
        {
            Engine.RunFrame();
            var cards = scene.hand.cardsInHand;
            // The check runs on the frame the count grows. For example, when the third card
            // appears, the first card must already sit at Hand.x - 2 * 50 = Hand.x - 100.
            if (cards.Count > counts.LastOrDefault() && cards.Count > 1)
            {
                // A new card starts only once the one before it has arrived and the hand has fanned.
                Assert.Equal(Hand.x - (cards.Count - 1) * 50, cards[0].transform.position.x, 3);
            }
            // One entry per frame, so runs of equal counts measure how long each card count
            // lasted.
            counts.Add(cards.Count);
            // No card may be clickable while the hand is short of three or any card is still
            // moving.
            if (cards.Count < 3 || scene.gameManager.isAnimatingCard)
            {
                Assert.DoesNotContain(cards, c => c.GetComponent<CardDisplay>().cardIsClickable);
            }
        }

        // Distinct keeps first-seen order, so this also proves the count rose 1, 2, 3 without
        // skipping or shrinking.
        Assert.Equal(new[] { 1, 2, 3 }, counts.Distinct());
        // More than ten frames with a single card shows the first card travelled alone before the
        // second started.
        Assert.True(counts.Count(c => c == 1) > 10);
        Assert.False(scene.gameManager.isAnimatingCard);
        // cardsAll also holds the free card, so this checks that it was enabled too.
        Assert.True(scene.hand.cardsAll.TrueForAll(c => c.GetComponent<CardDisplay>().cardIsClickable));
    }

    [Fact]
    public void HandFansOneTwoOddAndEvenCounts()
    {
        var scene = StartLevel();
        // Cards sit 100 apart around Hand.x - 50. Their z rises by 0.5 per card, middle cards lift
        // by 0.1 in y, and tilts fall by 3 degrees from left to right. The expectations for one,
        // two, four and five cards follow the same spacing.
        AssertFan(scene, (-150, 0, 0, 3), (-50, 0.1f, 0.5f, 0), (50, 0, 1, -3));

        // Emptying the hand first lets each count be built up from one card.
        scene.hand.ClearHand();
        Draw(scene, 1);
        AssertFan(scene, (-50, 0, 0, 0));
        Draw(scene, 1);
        AssertFan(scene, (-100, 0, 0, 3), (0, 0, 0.1f, -3));
        Draw(scene, 2);
        AssertFan(scene, (-200, 0, 0, 6), (-100, 0.1f, 0.5f, 3), (0, 0.1f, 1, 0), (100, 0, 1.5f, -3));
        Draw(scene, 1);
        AssertFan(scene, (-250, 0, 0, 6), (-150, 0.1f, 0.5f, 3), (-50, 0.2f, 1, 0), (50, 0.2f, 1.5f, -3), (150, 0.1f, 2, -6));
    }

    [Fact]
    public void DiscardRefansFliesTheCardOffAndADrawWaitsForIt()
    {
        var scene = StartLevel();
        // The middle card of three is discarded.
        GameObject card = scene.hand.cardsInHand[1];
        Vector3 discardPoint = scene.hand.transform.parent.Find("DiscardPoint").position;

        scene.hand.Discard(card);
        // The two remaining cards take the two-card layout at once, before the discarded card
        // finishes flying.
        AssertFan(scene, (-100, 0, 0, 3), (0, 0, 0.1f, -3));
        // This draw is made while the discarded card is still in flight.
        scene.hand.Draw(scene.turn);
        GameObject drawn = scene.hand.cardsInHand.Last();
        Vector3 drawPoint = drawn.transform.position;

        // After five frames the drawn card has not moved from where it was created, so it waits
        // for the discard.
        Frames(5);
        Assert.Equal(drawPoint, drawn.transform.position);
        RunUntil(() => card == null);
        // Vector2.Distance uses only x and y, so the card's depth is ignored when checking that it
        // reached the discard point.
        Assert.True(Vector2.Distance(discardPoint, card.transform.position) < 0.5f);
        RunUntil(() => !scene.gameManager.isAnimatingCard);
        Assert.NotEqual(drawPoint, drawn.transform.position);
        // Two kept cards plus the new one.
        Assert.Equal(3, scene.hand.cardsInHand.Count);
    }

    [Fact]
    public void FreeCardIsReachedByEnableAndDisableAndRefillsItsSlot()
    {
        var scene = StartLevel();
        GameObject free = FreeCard(scene);

        // DisableCards and EnableCards reach the free card as well as the cards in hand.
        scene.hand.DisableCards();
        Assert.False(free.GetComponent<CardDisplay>().cardIsClickable);
        scene.hand.EnableCards();
        Assert.True(free.GetComponent<CardDisplay>().cardIsClickable);

        // After ClearHand the free card is the only entry left in cardsAll and is absent from
        // cardsInHand.
        scene.hand.ClearHand();
        Engine.RunFrame();
        Assert.Empty(scene.hand.cardsInHand);
        Assert.Equal(new[] { free }, scene.hand.cardsAll);

        // Two frames after the free card is destroyed, the slot holds one new object that shows
        // the same free card.
        Object.Destroy(free);
        Engine.RunFrame();
        Engine.RunFrame();
        Transform slot = scene.hand.transform.parent.Find("FreeCardSlot");
        Assert.Equal(1, slot.childCount);
        Assert.NotSame(free, slot.GetChild(0).gameObject);
        Assert.Equal(scene.freeCard, slot.GetChild(0).GetComponent<CardDisplay>().card);
    }

    [Fact]
    public void DiscardPickHoldsCardPlayUntilTheEventHappens()
    {
        var scene = StartLevel();

        // After DiscardPick the animating flag stays set, even ten frames later, until
        // eventHappened is raised.
        scene.hand.DiscardPick();
        Frames(10);
        Assert.True(scene.gameManager.isAnimatingCard);

        // Within two frames the flag clears and eventHappened is reset to false, so the next
        // DiscardPick waits for a new event.
        scene.hand.eventHappened = true;
        Frames(2);
        Assert.False(scene.gameManager.isAnimatingCard);
        Assert.False(scene.hand.eventHappened);
    }

    [Fact]
    public void PathPreviewPutsAMarkerPerStepAndShrinksLongPathsIntoTheArea()
    {
        var scene = StartLevel();
        var turn = CardIn(scene, scene.turn).GetComponent<CardMovePathDraw>();
        var leap = CardIn(scene, scene.leap).GetComponent<CardMovePathDraw>();

        // The turn card gets one marker per step, 0.3 units apart: up to (0, 0.3), then right to
        // (0.3, 0.3). Each marker's Inside renderer uses the card's pathMaterial. The sizer stays
        // at scale one because this short path fits.
        Assert.Equal(2, turn.pathMarkers.Count);
        Assert.True(Vector3.Distance(turn.pathMarkers[0].transform.localPosition, new Vector3(0, 0.3f, 0)) < 0.01f);
        Assert.True(Vector3.Distance(turn.pathMarkers[1].transform.localPosition, new Vector3(0.3f, 0.3f, 0)) < 0.01f);
        Assert.All(turn.pathMarkers, m => Assert.Same(scene.turn.pathMaterial, m.transform.Find("Inside").GetComponent<Renderer>().material));
        Assert.Equal(Vector3.one, turn.pathSizer.transform.localScale);

        Assert.Equal(3, leap.pathMarkers.Count);
        // The leap path is shrunk below scale one, and both ends (P1 and P2) of every marker must
        // then lie inside the area's collider bounds.
        Assert.True(leap.pathSizer.transform.localScale.x < 1);
        Bounds area = leap.pathArea.GetComponent<BoxCollider>().bounds;
        Assert.All(leap.pathMarkers, m => Assert.True(area.Contains(m.transform.Find("P1").position) && area.Contains(m.transform.Find("P2").position)));
    }
}
