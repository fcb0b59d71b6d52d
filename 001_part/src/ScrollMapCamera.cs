/*
 * The up and down arrows move this object along its local y at 25 units per second, and Z toggles
 * the map camera's field of view between 30 (zoomed in) and 60.
 */
using UnityEngine;

public class ScrollMapCamera : MonoBehaviour
{
    [SerializeField]
    private Camera mapCamera;

    private float movementSpeed = 25;

    private const int minScroll = 10;
    private const int maxScroll = 90;

    private int zoomInValue = 30;
    private int zoomOutValue = 60;

    private bool isZoomedIn = true;
    private void Update()
    {
        HandleMovementInput();
    }
     
    private void HandleMovementInput()
    {
        if (Input.GetKey(KeyCode.DownArrow))
        {
            // The limit is checked before moving, so the position can pass 10 or 90 by up to one
            // frame's step.
            if (transform.localPosition.y >= minScroll)
            {
                transform.Translate(new Vector3(0, -movementSpeed * Time.deltaTime, 0));
            }
        }
        
        if (Input.GetKey(KeyCode.UpArrow))
        {
            if(transform.localPosition.y <= maxScroll)
            {
                transform.Translate(new Vector3(0, movementSpeed * Time.deltaTime, 0));
            }
        } 

        if (Input.GetKeyDown(KeyCode.Z))
        {
            // The field of view isn't set at start, so the first press sets 60.
            isZoomedIn = !isZoomedIn;

            if (isZoomedIn)
            {
                mapCamera.fieldOfView = zoomInValue;
            }
            else
            {
                mapCamera.fieldOfView = zoomOutValue;
            }
        }
    }
}
