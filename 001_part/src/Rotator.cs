/*
 * Reward asks GameStateManager to load the next level, and Rotator spins its object about its
 * local Y axis by speed degrees per second.
 */
using UnityEngine;

public class Reward : MonoBehaviour
{
    public void OnContinueClicked()
    {
        GameStateManager.instance.LoadNextLevel();
    }
}

public class Rotator : MonoBehaviour
{
    [SerializeField]
    private float speed = 50f;

    void Update()
    {
        transform.Rotate(new Vector3(0f, 1f, 0f) * speed * Time.deltaTime);
    }
}
