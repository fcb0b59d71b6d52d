/// <summary>
/// What GameEventListener implements so it can register with a GameEvent.
/// </summary>
public interface IGameEventListener
{
    void OnEventRaised();
}
