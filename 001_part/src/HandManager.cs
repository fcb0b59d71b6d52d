/*
 * Spawns card prefab instances, animates them along waypoint lists into and out of the player's
 * hand, and lays the hand out as a fan. cardsInHand holds the laid-out cards, while cardsAll also
 * holds the free card kept at freeCardPos, and clickability is toggled over cardsAll. Each
 * animation coroutine raises GameManager.instance.isAnimatingCard while it runs. The discard flag
 * makes a draw wait until a running discard animation has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CardGame;
using UnityEngine.Events;

public class HandManager : MonoBehaviour
{
    public List<GameObject> cardsInHand;
    public List<GameObject> cardsAll;
    public GameManager gameManager;
    [SerializeField]
    private GameObject cardPrefab;

    public float cardSize = 100;
    public float cardYOffset = 1.0f;
    private float defaultcardRotationMax = 15;
    [SerializeField]
    private float cardMovementSpeed = 10.0f;
    private bool discard = false;

    public bool eventHappened = false;

    [SerializeField]
    private List<Transform> cardMovePoints;
    private Transform nextPos;

    [SerializeField]
    private List<Transform> discardPointsForCard;

    private GameObject lastCard;
    private GameObject currentcard;

    [SerializeField]
    private Transform freeCardPos;
    [SerializeField]
    private Card FreeCard;

    private void Start()
    {
        nextPos = cardMovePoints[0];
    }

    private void Update()
    {
        // Recreates the free card whenever its slot is empty, such as after it was played; it
        // never joins cardsInHand.
        if (freeCardPos.childCount < 1)
        {
            CreateCard(FreeCard, freeCardPos, addTohand: false, cardIsClickableOnCreate: true);
        }
    }

    public GameObject CreateCard(Card card, Transform cardPos = null, bool addTohand = true, bool cardIsClickableOnCreate = true)
    {
        GameObject spawnedCard;
        if (cardPos != null)
        {
            spawnedCard = Instantiate(cardPrefab, cardPos.position, Quaternion.identity, cardPos);
        }
        else
        {
            // Without a slot, the card starts at the first move point under this object's parent,
            // ready to travel the draw path.
            spawnedCard = Instantiate(cardPrefab, cardMovePoints[0].transform.position, Quaternion.identity, transform.parent.transform);
        }

        spawnedCard.GetComponent<CardDisplay>().hand = gameObject;

        spawnedCard.GetComponent<CardDisplay>().Init(card);
        spawnedCard.GetComponent<CardDisplay>().InitializeClickAction(CardClicked);

        if (addTohand) { cardsInHand.Add(spawnedCard); }
        cardsAll.Add(spawnedCard);

        spawnedCard.GetComponent<CardDisplay>().cardIsClickable = cardIsClickableOnCreate;

        return spawnedCard;
    }

    /// <summary>
    /// Lays cards out left to right. The first card sits half the hand's width left of this object,
    /// tilted by CardRotationPick. Each later card is placed from lastCard, one cardSize to the
    /// right, drawn deeper on z, tilted 3 degrees less, and raised or lowered by moveUpAmount. An
    /// empty hand is left untouched.
    /// </summary>
    public void UpdateCardHand()
    {
        if (cardsInHand.Count > 0)
        {
            //store the max rotation for easier access
            float maxRotation = CardRotationPick(cardsInHand.Count);

            // loop through the cards we have in our hand
            for (int i = 0; i < cardsInHand.Count; i++)
            {
                //y offset for each card, to create a half circle arc of card
                float moveUpAmount = 0.1f;

                if(i == 0)
                {
                    cardsInHand[i].transform.eulerAngles = new Vector3(0, 0, 0);
                    float x = transform.position.x;
                    x -= (cardSize * cardsInHand.Count) / 2;
                    cardsInHand[i].transform.position = new Vector3(x , transform.position.y, transform.position.z);
                    cardsInHand[i].transform.eulerAngles = new Vector3(cardsInHand[i].transform.eulerAngles.x, cardsInHand[i].transform.eulerAngles.y, maxRotation);
                }
                else
                {
                    // Example with 4 cards, cardSize 100 and this object at x 0: x runs -200,
                    // -100, 0, 100, tilt runs 6, 3, 0, -3, and y steps +0.1, 0, -0.1 give 0, 0.1,
                    // 0.1, 0.
                    if (cardsInHand.Count % 2 == 0)
                    {
                        // Two cards are mirrored instead: the second sits level with the first,
                        // cardSize to the right and 0.1 deeper, with the opposite tilt (3 and -3).
                        if(cardsInHand.Count == 2)
                        {
                            moveUpAmount = 0;
                            cardsInHand[i].transform.position = new Vector3(lastCard.transform.position.x + cardSize, lastCard.transform.position.y + moveUpAmount, lastCard.transform.position.z + 0.1f); ;
                            cardsInHand[i].transform.eulerAngles = new Vector3(lastCard.transform.eulerAngles.x, lastCard.transform.eulerAngles.y, -lastCard.transform.eulerAngles.z);
                        }
                        else if (i == cardsInHand.Count/2) { moveUpAmount = 0; SetCardPos(cardsInHand[i], moveUpAmount); }
                        else if (i > cardsInHand.Count/2) { moveUpAmount = -0.1f; SetCardPos(cardsInHand[i], moveUpAmount); }
                        else { SetCardPos(cardsInHand[i], moveUpAmount); }
                    }
                    else
                    {
                        // Odd example with 5 cards: steps +0.1, +0.1, 0, -0.1 give y 0, 0.1, 0.2,
                        // 0.2, 0.1 and tilts 6, 3, 0, -3, -6. With 3 cards the last step is -0.1,
                        // giving y 0, 0.1, 0.
                        if (i == cardsInHand.Count / 2   ) {  moveUpAmount = 0.1f; }
                        else if(i == (cardsInHand.Count / 2) +1 && cardsInHand.Count > 3) { moveUpAmount = 0; }
                        else if (i >= cardsInHand.Count / 2) { moveUpAmount = -0.1f; }

                        SetCardPos(cardsInHand[i], moveUpAmount);
                    }
                    
                }

                lastCard = cardsInHand[i];
            }

            // set the next position to next available card spot
            if (cardMovePoints.Last().position != cardsInHand.Last().transform.position)
            {
                // Parks the last move point 1.5 card widths right of the last card at this
                // object's height, so the next drawn card's path ends at the next free slot.
                cardMovePoints.Last().position = new Vector3(cardsInHand.Last().transform.position.x + cardSize + (cardSize/2), transform.position.y, transform.position.z);
                nextPos = cardMovePoints[0];
            }
        }
    }

    /// <summary>
    /// Waits out any running discard, disables every card, then moves this card through each point
    /// in turn at cardMovementSpeed units per second until it is within 0.5 on x and y. The card is
    /// already in cardsInHand from CreateCard, so UpdateCardHand then snaps it to its exact slot.
    /// DrawCardsToHand re-enables cards after its last one.
    /// </summary>
    private IEnumerator MoveCardToHand(GameObject card, List<Transform> points)
    {
        GameManager.instance.isAnimatingCard = true;

        //clear out ortiginal card rotation
        card.transform.eulerAngles = new Vector3(0, 0, 0);

        card.GetComponent<CardDisplay>().cardIsClickable = false;

        while (discard == true)
        {
            yield return null;
        }

        DisableCards();

        foreach (Transform point in points)
        {
            while (Vector2.Distance(card.transform.position, point.position) >= 0.5f)
            {
                card.transform.position = Vector3.MoveTowards(card.transform.position, point.position, cardMovementSpeed * Time.deltaTime);

                yield return null;
            }
        }

        UpdateCardHand();

        GameManager.instance.isAnimatingCard = false;
    }

    /// <summary>
    /// Removes the card from both lists and lays the hand out again first, so the remaining cards
    /// close the gap while this one travels the discard points. The card is destroyed on arrival,
    /// and clearing discard lets any waiting draw proceed.
    /// </summary>
    private IEnumerator MoveCardFromHand(GameObject card, List<Transform> points)
    {
        GameManager.instance.isAnimatingCard = true;

        cardsInHand.Remove(card);
        cardsAll.Remove(card);
        card.GetComponent<CardDisplay>().cardIsClickable = false;
        UpdateCardHand();

        //clear out ortiginal card rotation
        card.transform.eulerAngles = new Vector3(0, 0, 0);

        foreach (Transform point in points)
        {
            while (Vector2.Distance(card.transform.position, point.position) >= 0.5f)
            {
                card.transform.position = Vector3.MoveTowards(card.transform.position, point.position, cardMovementSpeed * Time.deltaTime);

                yield return null;
            }
        }

        discard = false;

        Destroy(card);
        GameManager.instance.isAnimatingCard = false;
    }

    public void Draw(Card card)
    {
        currentcard = CreateCard(card);
        StartCoroutine(MoveCardToHand(currentcard, cardMovePoints));
    }

    public void Discard(GameObject card)
    {
        // Set before the coroutine starts, so a draw begun during this discard waits in
        // MoveCardToHand.
        discard = true;
        currentcard = card;
        StartCoroutine(MoveCardFromHand(currentcard, discardPointsForCard));
    }

    // used on weird card hens an event has to happen for something like discard. 
    public void DiscardPick()
    {
        currentcard = null;
        StartCoroutine(WaitForEvent());
    }

    private void SetCardPos(GameObject card, float moveUpAmount)
    {
         // Relies on lastCard being the card placed just before in UpdateCardHand's loop.
         card.transform.position = new Vector3(lastCard.transform.position.x + cardSize, lastCard.transform.position.y + moveUpAmount, lastCard.transform.position.z + 0.5f); ;
         card.transform.eulerAngles = new Vector3(lastCard.transform.eulerAngles.x, lastCard.transform.eulerAngles.y, lastCard.transform.eulerAngles.z - 3); ;
    }

    public void CardClicked(GameObject obj)
    {
        StartCoroutine(gameManager.PlayCard(obj));
    }

    /// <summary>
    /// Holds the animation flag until another component sets eventHappened, then resets it at once
    /// so the next wait needs a new event.
    /// </summary>
    private IEnumerator WaitForEvent()
    {
        GameManager.instance.isAnimatingCard = true;

        yield return new WaitUntil(() => eventHappened == true);
        eventHappened = false;

        GameManager.instance.isAnimatingCard = false;
    }

    /// <summary>
    /// Hand cards leave cardsAll too, while the free card stays in it; UpdateCardHand then does
    /// nothing because the hand is empty.
    /// </summary>
    public void ClearHand()
    {
        foreach (var card in cardsInHand)
        {
            cardsAll.Remove(card);
            Destroy(card);
        }

        cardsInHand.Clear();
        UpdateCardHand();
    }

    public void DisableCards()
    {
        foreach (var card in cardsAll)
        {
            card.GetComponent<CardDisplay>().cardIsClickable = false;
        }
    }

    public void EnableCards()
    {
        foreach (var card in cardsAll)
        {
            card.GetComponent<CardDisplay>().cardIsClickable = true;
        }
    }

    /// <summary>
    /// Gives the first card's tilt. Hand sizes are paired so that, with 3 degrees less per card,
    /// odd hands come out symmetric: 9 cards run from 12 to -12, and 3 cards from 3 to -3. One
    /// card, or more than ten, gets 0.
    /// </summary>
    private float CardRotationPick(int count)
    {
        switch (count)
        {
            case 10:
                return defaultcardRotationMax;
            case 9:
                return defaultcardRotationMax - 3;
            case 8:
                return defaultcardRotationMax - 3;
            case 7:
                return defaultcardRotationMax - 6;
            case 6:
                return defaultcardRotationMax - 6;
            case 5:
                return defaultcardRotationMax - 9;
            case 4:
                return defaultcardRotationMax - 9;
            case 3:
                return defaultcardRotationMax - 12;
            case 2:
                return defaultcardRotationMax - 12;
            default:
                return 0;
        }
    }

    // used for drawing a list of cards.
    public IEnumerator DrawCardsToHand(List<Card> cards)
    {
        // Cards are created unclickable, and each one finishes its animation before the next is
        // created; all cards are enabled only after the last.
        GameManager.instance.isAnimatingCard = true;

        foreach (var card in cards)
        {
            yield return StartCoroutine(MoveCardToHand(CreateCard(card, null, true, false), cardMovePoints));
        }
        EnableCards();

        GameManager.instance.isAnimatingCard = false;
    }
}
