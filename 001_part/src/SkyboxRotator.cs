/*
 * Spins the scene skybox every frame, with public toggles to pause the spin or reverse its
 * direction.
 */
using UnityEngine;

public class SkyboxRotator : MonoBehaviour
{
    [SerializeField]
    private float RotationPerSecond = 1;
    private bool _rotate = true;
    private float _rotateDirection = -1;

    protected void Update()
    {
        if (_rotate)
            RenderSettings.skybox.SetFloat("_Rotation", Time.time * RotationPerSecond * _rotateDirection);
    }

    public void ToggleSkyboxRotation()
    {
        _rotate = !_rotate;
    }

    public void ToggleSkyboxRotationDirection()
    {
        _rotateDirection *= -1;
    }
}
