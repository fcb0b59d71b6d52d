using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Listens to a GameEvent while enabled and answers it with its response.
/// </summary>
public class GameEventListener : MonoBehaviour, IGameEventListener
{
    public GameEvent gameEvent;
    public UnityEvent response;

    private void OnEnable()
    {
        gameEvent.RegisterListener(this);
    }

    private void OnDisable()
    {
        gameEvent.UnregisterListener(this);
    }

    public void OnEventRaised()
    {
        response.Invoke();
    }
}
