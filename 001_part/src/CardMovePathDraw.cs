/*
 * Draws a move preview. SetDirections stores the material and drops a player marker where
 * placeMarker currently sits. It then walks placeMarker one 0.3-unit step per direction, leaving a
 * tinted path marker at each stop. Last, it shrinks pathSizer until each marker's P1 and P2 points
 * lie inside pathArea's box collider. placeMarker is moved in place and not reset, so a later call
 * starts where the last path ended, and pathMarkers grows across calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardMovePathDraw : MonoBehaviour
{
    public GameObject pathMarker;
    public GameObject playerMarker;
    public GameObject placeMarker;
    public GameObject pathSizer;
    public GameObject pathArea;

    private float spaceBetweenMarkers = 0.3f;

    public List<GameObject> pathMarkers;

    private Material color;

    // used to draw move and where the move is going to end up.
    public void SetDirections(List<CardGame.Direction> dir, Material c)
    {
        color = c;
        // Spawned before DrawMovement moves placeMarker, so the player marker shows where the move
        // starts, not where it ends.
        Instantiate(playerMarker, placeMarker.transform.position, Quaternion.Euler(-90, 90, 0), placeMarker.transform.parent);
        DrawMovement(dir);
        CheckMovementPath();
    }

    // draw the path that your player will take.
    private void DrawMovement(List<CardGame.Direction> moves)
    {
        // Example starting from (0,0,0) with Up, Up, Right: markers land at (0,0.3,0), (0,0.6,0)
        // and (0.3,0.6,0). A value matching none of the four directions adds no marker.
        foreach(CardGame.Direction dir in moves )
        {
            if(dir == CardGame.Direction.Up)
            {
                placeMarker.transform.position += new Vector3(0, spaceBetweenMarkers, 0);
                CreatePathMarker();
            }
            else if (dir == CardGame.Direction.Down)
            {
                placeMarker.transform.position += new Vector3(0, -spaceBetweenMarkers, 0);
                CreatePathMarker();
            }
            else if (dir == CardGame.Direction.Left)
            {
                placeMarker.transform.position += new Vector3(-spaceBetweenMarkers, 0, 0);
                CreatePathMarker();
            }
            else if (dir == CardGame.Direction.Right)
            {
                placeMarker.transform.position += new Vector3(spaceBetweenMarkers, 0, 0);
                CreatePathMarker();
            }
        }
    }

    // checks the path to see that it fits in attack area.
    private void CheckMovementPath()
    {
        foreach(GameObject path in pathMarkers)
        {
            CheckPathArea(path);
        }
    }

    private void CreatePathMarker()
    {
        GameObject marker = Instantiate(pathMarker, placeMarker.transform.position, Quaternion.identity, placeMarker.transform.parent);
        // The marker prefab needs a child named Inside with a Renderer, and color must already be
        // set, which SetDirections does before drawing.
        marker.transform.Find("Inside").GetComponent<Renderer>().material = color;
        pathMarkers.Add(marker);
    }

    // checks the path to see that it fits in attack area.
    private void CheckPathArea(GameObject pathPart)
    {
        Vector3 scaleDownAmount = new Vector3(-0.01f, -0.01f, -0.01f);
        GameObject pointOne = pathPart.transform.Find("P1").gameObject;
        GameObject pointTwo = pathPart.transform.Find("P2").gameObject;

        // Each pass shrinks pathSizer by 0.01 on every axis, and the loop ends only once both
        // points are inside the collider's bounds.
        while (!pathArea.GetComponent<BoxCollider>().bounds.Contains(pointOne.transform.position) || !pathArea.GetComponent<BoxCollider>().bounds.Contains(pointTwo.transform.position))
        {
            pathSizer.transform.localScale += scaleDownAmount;
        }
    }

    private void ClearPath()
    {
        foreach(GameObject path in pathMarkers)
        {
            Destroy(path);
        }
    }
}
