/*
 * Sets the scene skybox to the material whose index is the dropdown's selected value, and resets
 * its rotation to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkyboxChanger : MonoBehaviour
{
    public Material[] Skyboxes;
    Dropdown _dropdown;

    public void Awake()
    {
        _dropdown = GetComponent<Dropdown>();
    }

    public void ChangeSkybox()
    {
        RenderSettings.skybox = Skyboxes[_dropdown.value];
        RenderSettings.skybox.SetFloat("_Rotation", 0);
    }
}
