using System.Collections;
using System.Collections.Generic;
using CardGame;
using UnityEngine;

/// <summary>
/// Runs a level: joins the hand, the player guide, the world collider and the map state.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public PlayerGuide playerGuide;
    public GameObject hand;
    public GameObject worldCollider;
    public Camera mainCamera;
    public Camera mapCamera;
    public GameObject rewardScreen;
    public List<Card> startingCards;

    public int health = 10;
    public bool isAnimatingCard = false;
    public bool lockedIn = false;
    public float playerCardPickWaitTime = 0.5f;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        playerGuide.Init(this, mainCamera);
        playerGuide.newLevelLoad = true;
        StartCoroutine(hand.GetComponent<HandManager>().DrawCardsToHand(startingCards));
    }

    /// <summary>
    /// Lets the player place and walk the card's path; once walked, the card is discarded and the
    /// turn ends. A cancelled card stays in the hand, and a click while a card is placed is ignored.
    /// </summary>
    public IEnumerator PlayCard(GameObject cardObject)
    {
        if (isAnimatingCard || playerGuide.playerIsMoving || playerGuide.currentStage != PlayerGuide.TurnStages.CardPick)
        {
            yield break;
        }

        Card card = cardObject.GetComponent<CardDisplay>().card;
        bool cancelled = false;
        yield return StartCoroutine(playerGuide.CreateMovement(card.directions, card.jump, card.sturdy, card.climb, played => cancelled = !played));

        if (!cancelled)
        {
            hand.GetComponent<HandManager>().Discard(cardObject);
            worldCollider.GetComponent<WorldCollider>().EndTurn();
        }
    }

    public bool isMapCameraVisible()
    {
        return mapCamera.enabled;
    }

    public void RemoveHealth(int amount)
    {
        health -= amount;
    }

    /// <summary>
    /// The player reached an exit portal: the run moves on to the map node that portal leads to,
    /// and the reward screen shows; its Continue loads that node's level.
    /// </summary>
    public IEnumerator ExitLevel(bool isLeftPortal)
    {
        playerGuide.atExitPortal = true;
        GameStateManager state = GameStateManager.instance;
        Vector2Int next = state.currentLevel.GetNextLevelLocation(isLeftPortal);
        state.currentLevel = state.mapObjects.Find(mapObject => mapObject.location == next);
        rewardScreen.SetActive(true);
        yield break;
    }
}
