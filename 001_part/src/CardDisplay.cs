using System;
using CardGame;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a card in the hand and hands a click on it to the click action while it is clickable.
/// </summary>
public class CardDisplay : MonoBehaviour, IPointerClickHandler
{
    public GameObject hand;
    public Card card;
    public bool cardIsClickable = true;

    private Action<GameObject> clickAction;

    public void Init(Card c)
    {
        card = c;
        GetComponent<CardMovePathDraw>().SetDirections(card.directions, card.pathMaterial);
    }

    public void InitializeClickAction(Action<GameObject> action)
    {
        clickAction = action;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (cardIsClickable)
        {
            clickAction(gameObject);
        }
    }
}
