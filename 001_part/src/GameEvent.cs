using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameEvent", menuName = "Game Event")]
public class GameEvent : ScriptableObject
{
    private readonly List<IGameEventListener> m_listeners = new List<IGameEventListener>();

    public void OnEventRaised()
    {
        // Iterating backwards lets a listener unregister itself during the callback without
        // skipping the others.
        for (int i = m_listeners.Count - 1; i >= 0; i--)
        {
            //Raise game event on i game event listener. 
            m_listeners[i].OnEventRaised();
        }
    }

    //Register a listener to this GameEvent so it is raised when OnEventRaised is raised. 
    public void RegisterListener(IGameEventListener listener)
    {
        // Duplicates are not checked, so a listener registered twice is raised twice.
        m_listeners.Add(listener);
    }

    //Unregister a listener from this GameEvent.
    public void UnregisterListener(IGameEventListener listener)
    {
        m_listeners.Remove(listener);
    }
}
