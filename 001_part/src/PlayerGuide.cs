using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Previews, rotates, flips and then walks the path of a played movement card. The guide (this
/// transform) sits guideY above the player and steps along the path with raycasts, filling
/// MovementBlocks (cells the player walks to) and BlockMarkers (visible markers). The walk later
/// consumes both lists in order.
/// </summary>
public class PlayerGuide : MonoBehaviour
{
    public GameManager gameManager; //gives access to game manager
    private GameObject worldCollider;
    public GameObject player; //gives access to player
    public GameObject playerMesh; //gives access to player
    public GameObject movementController; //gives access to movement controls

    /// <summary>
    /// Unit steps on the x/z plane, one per card direction. rotationForPlayerMovements holds the
    /// matching facing at the same index, so both lists must always be rebuilt together.
    /// </summary>
    List<Vector3> Movements = new List<Vector3>(); //hold players set movements
    /// <summary>
    /// Unrotated steps used as the source for every mouse rotation. Rotating from this list instead
    /// of from Movements stops turns from piling up. CreateMovement assigns it the same list object
    /// as Movements, and the object stays shared until Movements is reassigned.
    /// </summary>
    List<Vector3> OriginalMovements = new List<Vector3>(); //hold resets of players set movements

    List<GameObject> BlockMarkers = new List<GameObject>(); //list of spawned block markers

    public GameObject activeBlockPathObject; //block type for movement
    public GameObject invaildBlockPathObject; //block type for error
    public GameObject ArrowBlockPathObject; //block type for arrow pathing

    public Camera cam; //gives access to main camera

    public GameObject spawnPoint; //holds spawn point object
    public GameObject PlaceHolderCube; //holds top cube object
    
    List<GameObject> MovementBlocks = new List<GameObject>(); //list of real blocks for movement
    List<GameObject> PlaceHolderBlocks = new List<GameObject>(); //list of empty blocks for movement used for falling

    /// <summary>
    /// Euler facings that run in parallel with Movements: (0,0,0) faces +z, (0,180,0) faces -z,
    /// (0,90,0) faces +x and (0,-90,0) faces -x. MovePlayerGuide indexes this list with each move's
    /// index, so it must hold at least as many entries as Movements.
    /// </summary>
    public List<Vector3> rotationForPlayerMovements = new List<Vector3>(); //rotations the player faces for each movement

    bool isSturdy;
    bool canJump; //holds a bool to check if you can Jump
    public bool move;
    bool canClimb;
    bool makingPlayerFall = false;
    //animation logic
    Animator playerAnimation;

    public bool newLevelLoad; //set when the player is placed into a new level

    //basic action types available
    public enum Actions //used to make keep track of the current avilabel actions
    {
        actWalk, //action walk
        actJump, //action jump
        actClimb //action climb
    }

    public float animationSpeed = 0; //how fast the animation plays
    public float movementSpeed = 1f; //how fast the the player moves
    /// <summary>
    /// Longest downward floor ray in MovePlayerGuide. A drop longer than this counts as a fall.
    /// </summary>
    public int playFallAmount = 20; //how far down the player can fall

    public bool playerIsMoving = false; //checks if player is on the move
    public bool stopPlayer = false; //checks to see if player needs to be stopped

    bool Stumbled = false; //holds check to see if player has hit an invaild block
    bool GuideOut = false; //holds check to see if current guide is out on the map
    public bool GuideMoved = false; //holds check to see if the guide is to be moved
    public bool PlayerFell = false; //holds check to see if player has fell
    bool HitExit = true; //holds check to see if the player escaped the level
    bool IsLeftPortalExit = false; //basic check for if the left teleporter was the one that the player got to

    /// <summary>
    /// Height of the guide above the player. Rays start from the guide, so forward rays test the
    /// cell at body height.
    /// </summary>
    float guideY = 1f; //holds a float to help set the guide above the player

    public enum TurnStages //holds stages to check what phase the player is in 
    {
        CardPick, //phase in which the player picks a card
        RoationPick, //phase in which the player rotates camaera to pick an action
        FlipPick, //phase in which the player flips an action
        EndTurn //phase in which the player"s turn is done
    }

    public TurnStages currentStage = TurnStages.CardPick; //sets current phase of the player to card pick

    public enum MouseDirections //basic camera rotations set up
    {
        Top, //top of the screen
        Bottom, //bottom of the screen
        Left, //left side of the screen
        Right, //right side of the screen
        None //no spot was found
    }

    /// <summary>
    /// Starts as Top, because Top is the first enum member. A fresh mouse direction is only applied
    /// when it differs from this value.
    /// </summary>
    MouseDirections lastDir = 0; //last ditrection the player was in from mouse

    public bool atExitPortal = false; //lets other scripts know the player is at exit portal

    /// <summary>
    /// Rebuilds the preview from the current Movements. The flags are reset first because
    /// MovePlayerGuide only ever sets them to true.
    /// </summary>
    void MoveGuide()
    {
        //reset check values to false
        PlayerFell = false;
        HitExit = false;
        Stumbled = false;

        // A list count is never negative, so this branch always runs, even for an empty path.
        if (Movements.Count >= 0)
        {
            GuideOut = true; //let guide out check know theres a guide
            MovePlayerGuide(); //move all the guide points into place
        }

        GuideMoved = false; //reset if guide is moved
    }

    /// <summary>
    /// Puts the guide back above the player and removes the preview. Only invisible placeholder
    /// cells are destroyed; real floor blocks in MovementBlocks are only dropped from the list.
    /// </summary>
    void ResetGuide()
    {
        transform.position = new Vector3(player.transform.position.x, player.transform.position.y + guideY, player.transform.position.z); //reset the position of the guide


        //clear out all blocks
        foreach (GameObject item in MovementBlocks)
        {
            if (!item.GetComponent<MeshRenderer>().enabled)
            {
                Destroy(item);
            }
        }
        MovementBlocks.Clear();

        //clear out all infromation with regards to path making
        foreach (GameObject item in BlockMarkers)
        {
            Destroy(item);
        }
        BlockMarkers.Clear();

        //clear out all place holder blocks
        foreach (GameObject item in PlaceHolderBlocks)
        {
            Destroy(item);
        }
        PlaceHolderBlocks.Clear();
        GuideMoved = false;
    }

    void ClearMovement()
    {
        Movements.Clear(); //clear out the players movement
    }

    /// <summary>
    /// The marker drops 1.5 minus the collider height below the guide. For a guide at y=2 and a
    /// 1-high collider, it lands at y=1.5, plus offset. The r parameter tilts the marker about x;
    /// 180 turns an arrow over for the ladder and climb descents.
    /// </summary>
    void AddPathMarker(GameObject place, GameObject pathType, int r, Vector3 offset) //used to add markers on the guide
    {
        GameObject block = Instantiate(pathType, transform.position - new Vector3(0, 1.5f - (place.GetComponent<BoxCollider>().size.y), 0) + offset, Quaternion.identity); //spawn in the correct block type
        block.transform.rotation = Quaternion.Euler(r, 0, 0);
        BlockMarkers.Add(block); //add that type of marker to the second path list
    }

    /// <summary>
    /// Called once for each walked cell, so the markers must be added in path order. RemoveAt(0)
    /// throws on an empty list.
    /// </summary>
    void RemovePathMarker() //used to remove markers on the guide
    {
        GameObject obj = BlockMarkers[0]; //get gameobject we should remove
        BlockMarkers.RemoveAt(0); //remove the block 
        Destroy(obj); //make the removal happen within the game
    }

    public void RemoveAllPathMarker() //used to remove all the path markers
    {
        foreach (var item in BlockMarkers)
        {
            Destroy(item);
        }
        BlockMarkers.Clear();
    }

    /// <summary>
    /// Turns every step 90 degrees. +z becomes +x, -z becomes -x, +x becomes -z and -x becomes +z.
    /// The facings are rebuilt to match. Steps that are not axis unit vectors are dropped, which
    /// shortens the list.
    /// </summary>
    public void RotateMovementRight() //used to rotate movements right
    {
        ResetGuide(); //reset movement guide

        rotationForPlayerMovements.Clear(); //clear our rotations for when moves them

        List<Vector3> RotatedMovement = new List<Vector3>(); //make a new list to hold rotated movements

        foreach (Vector3 move in Movements)
        {
            //basic up
            if (move.z == 1) //move up
            {
                RotatedMovement.Add(new Vector3(1, 0, 0));
                rotationForPlayerMovements.Add(new Vector3(0, 90, 0));
            }
            //basic down
            else if (move.z == -1) //move down
            {
                RotatedMovement.Add(new Vector3(-1, 0, 0));
                rotationForPlayerMovements.Add(new Vector3(0, -90, 0));
            }
            //basic left
            else if (move.x == 1) //move left
            {
                RotatedMovement.Add(new Vector3(0, 0, -1));
                rotationForPlayerMovements.Add(new Vector3(0, 180, 0));
            }
            //basic right
            else if (move.x == -1) //moveright
            {
                RotatedMovement.Add(new Vector3(0, 0, 1));
                rotationForPlayerMovements.Add(new Vector3(0, 0, 0));
            }
        }
        Movements = RotatedMovement; //replace original with new one    

        MoveGuide();
    }

    /// <summary>
    /// Mirror of RotateMovementRight. +z becomes -x, -z becomes +x, +x becomes +z and -x becomes
    /// -z.
    /// </summary>
    public void RotateMovementLeft() //used to rotate movements left
    {
        ResetGuide(); //reset movement guide

        rotationForPlayerMovements.Clear(); //clear our rotations for when moves them

        List<Vector3> RotatedMovement = new List<Vector3>(); //make a new list to hold rotated movements

        foreach (Vector3 move in Movements)
        {
            //basic up
            if (move.z == 1) //move up
            {
                RotatedMovement.Add(new Vector3(-1, 0, 0));
                rotationForPlayerMovements.Add(new Vector3(0, -90, 0));
            }
            //basic down
            else if (move.z == -1) //move down
            {
                RotatedMovement.Add(new Vector3(1, 0, 0));
                rotationForPlayerMovements.Add(new Vector3(0, 90, 0));
            }
            //basic left
            else if (move.x == 1) //move left
            {
                RotatedMovement.Add(new Vector3(0, 0, 1));
                rotationForPlayerMovements.Add(new Vector3(0, 0, 0));
            }
            //basic right
            else if (move.x == -1) //moveright
            {
                RotatedMovement.Add(new Vector3(0, 0, -1));
                rotationForPlayerMovements.Add(new Vector3(0, 180, 0));
            }
        }
        Movements = RotatedMovement; //replace original with new one    

        MoveGuide();
    }

    /// <summary>
    /// Mirrors the path across the axis the first step faces. Steps sideways to that facing swap
    /// sign, and steps along it are kept. The first facing is read before ResetGuide, so
    /// rotationForPlayerMovements must be non-empty here.
    /// </summary>
    public void DefaultFlipMovement() //used to flip move in the defaule way
    {
        List<Vector3> startRot = rotationForPlayerMovements;
        List<Vector3> flippedMoves = new List<Vector3>();
        List<Vector3> flippedRots = new List<Vector3>();
        // Only the first step's facing chooses the mirror axis. For a path facing 0 or 180, +x and
        // -x swap while +z and -z are kept.
        Vector3 currentRot = startRot[0];
        ResetGuide();
        foreach (Vector3 move in Movements)
        {
            if (currentRot.y == 0 || currentRot.y == 180)
            {
                if (move.x == 1)
                {
                    flippedMoves.Add(new Vector3(-1, 0, 0));
                    flippedRots.Add(new Vector3(0, -90, 0));
                }
                else if (move.x == -1)
                {
                    flippedMoves.Add(new Vector3(1, 0, 0));
                    flippedRots.Add(new Vector3(0, 90, 0));
                }
                else if (move.z == 1)
                {
                    flippedMoves.Add(move);
                    flippedRots.Add(new Vector3(0, 0, 0));
                }
                else if (move.z == -1)
                {
                    flippedMoves.Add(move);
                    flippedRots.Add(new Vector3(0, 180, 0));
                }
            }
            else if (currentRot.y == 90 || currentRot.y == -90)
            {
                if (move.z == 1)
                {
                    flippedMoves.Add(new Vector3(0, 0, -1));
                    flippedRots.Add(new Vector3(0, 180, 0));
                }
                else if (move.z == -1)
                {
                    flippedMoves.Add(new Vector3(0, 0, 1));
                    flippedRots.Add(new Vector3(0, 0, 0));
                }
                else if (move.x == 1)
                {
                    flippedMoves.Add(move);
                    flippedRots.Add(new Vector3(0, 90, 0));
                }
                else if (move.x == -1)
                {
                    flippedMoves.Add(move);
                    flippedRots.Add(new Vector3(0, -90, 0));
                }
            }
            // Reassigned on every pass, so after the loop both fields point at the fully built
            // lists.
            rotationForPlayerMovements = flippedRots;
            Movements = flippedMoves;
        }
        // Mirrors OriginalMovements the same way, across the axis of its first step, so that later
        // mouse rotations keep the flip.
        ChangeOriginalMovements();
        MoveGuide();
    }

    /// <summary>
    /// The mouse-driven flip. It only flips when the requested step does not already appear in the
    /// path, so moving the mouse repeatedly to the same side does not toggle the path back.
    /// </summary>
    public void FlipMovement(Vector3 option) //used to flip moves mouse driven
    {
        bool hasRun = false;
        List<Vector3> startRot = rotationForPlayerMovements;
        List<Vector3> flippedMoves = new List<Vector3>();
        List<Vector3> flippedRots = new List<Vector3>();
        Vector3 currentRot = startRot[0];
        // The loop breaks on the first match, so hasRun ends true only if option is present.
        foreach (var item in Movements)
        {
            if (item == option)
            {
                hasRun = true;
                break;
            }
            else
            {
                hasRun = false;
            }
        }

        if (!hasRun)
        {
            ResetGuide();
            foreach (Vector3 move in Movements)
            {
                if (currentRot.y == 0 || currentRot.y == 180)
                {
                    if (move.x == 1)
                    {
                        flippedMoves.Add(new Vector3(-1, 0, 0));
                        flippedRots.Add(new Vector3(0, -90, 0));
                    }
                    else if (move.x == -1)
                    {
                        flippedMoves.Add(new Vector3(1, 0, 0));
                        flippedRots.Add(new Vector3(0, 90, 0));
                    }
                    else if (move.z == 1)
                    {
                        flippedMoves.Add(move);
                        flippedRots.Add(new Vector3(0, 0, 0));
                    }
                    else if (move.z == -1)
                    {
                        flippedMoves.Add(move);
                        flippedRots.Add(new Vector3(0, 180, 0));
                    }
                }
                else if (currentRot.y == 90 || currentRot.y == -90)
                {
                    if (move.z == 1)
                    {
                        flippedMoves.Add(new Vector3(0, 0, -1));
                        flippedRots.Add(new Vector3(0, 180, 0));
                    }
                    else if (move.z == -1)
                    {
                        flippedMoves.Add(new Vector3(0, 0, 1));
                        flippedRots.Add(new Vector3(0, 0, 0));
                    }
                    else if (move.x == 1)
                    {
                        flippedMoves.Add(move);
                        flippedRots.Add(new Vector3(0, 90, 0));
                    }
                    else if (move.x == -1)
                    {
                        flippedMoves.Add(move);
                        flippedRots.Add(new Vector3(0, -90, 0));
                    }
                }
            }
            rotationForPlayerMovements = flippedRots;
            Movements = flippedMoves;
            MoveGuide();
        }
    }

    /// <summary>
    /// Walks the player cell by cell along MovementBlocks, then deals with a stumble, a fall, the
    /// exit, and a final snap to the floor. Cards stay disabled for the whole walk so the path
    /// cannot be changed part way.
    /// </summary>
    IEnumerator MovePlayerDownPath() //used to move the player
    {
        gameManager.GetComponent<GameManager>().hand.GetComponent<HandManager>().DisableCards(); //disable cards for player so when they get in a bad action they cant just change there move

        playerIsMoving = true; //show other scripts that we are moving
        int lastMovedRotation = 0;
        // Throws if no facing exists, so a path must never be walked with an empty rotation list.
        Vector3 rot = rotationForPlayerMovements[0];
        for (int i = 0; i < MovementBlocks.Where(x => true).ToList().Count; i++)
        {
            // Climb and ladder add extra cells to MovementBlocks, so it can be longer than the
            // facing list. Past the end, the last facing that was read is kept.
            try
            {
                rot = rotationForPlayerMovements[i];
            }
            catch { }
            player.transform.GetChild(0).transform.rotation = Quaternion.Euler(rot);
            // The target is the block's top surface: its position plus its collider height.
            Vector3 blockpos = new Vector3(MovementBlocks[i].transform.position.x, MovementBlocks[i].transform.GetComponent<BoxCollider>().size.y + MovementBlocks[i].transform.position.y, MovementBlocks[i].transform.position.z);
            playerAnimation.Play("Walk");
            while (Vector3.Distance(player.transform.position, blockpos) >= 0.01f)
            {
                player.transform.position = Vector3.MoveTowards(player.transform.position, blockpos, movementSpeed * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
            // Walking over a spawn block makes it the respawn point for later falls.
            if (MovementBlocks[i].GetComponent<Cube>().isSpawn) //check for a spawn
            {
                spawnPoint = MovementBlocks[i]; //change the players spawn type
            }
            // The path and the marker list advance together, one marker for each cell reached.
            RemovePathMarker();
            player.transform.position = blockpos;

            //check to see if we hit a block that should be there
            if (!MovementBlocks[i].GetComponent<MeshRenderer>().enabled)
            {
                Destroy(MovementBlocks[i]);
            }
            // Holds the walk between cells while stopPlayer is set.
            yield return WaitForPlayCanMove();
            lastMovedRotation = i;

        }

        // Sturdy cards ignore walls: MovePlayerGuide never sets Stumbled for them, and this check
        // also skips the penalty.
        if (Stumbled && !isSturdy) //if invaild block was hit remove health from player as a form of punishment
        {
            gameManager.RemoveHealth(1);
            playerAnimation.Play("Roll");
        }

        //delete path markers for all blocks
        if (BlockMarkers.Where(x => true).ToList().Count > 0)
        {
            RemoveAllPathMarker();
        }

        //if player fell make them fall
        if (PlayerFell)
        {
            Debug.Log("Player Fell!");
            // Faces the player toward the step after the last cell reached. If that index is past
            // the end of the list, the last facing is used instead.
            int indx;
            try
            {
                indx = lastMovedRotation + 1;
                player.transform.GetChild(0).transform.rotation = Quaternion.Euler(rotationForPlayerMovements[indx]);
            }
            catch
            {
                indx = rotationForPlayerMovements.Where(x => true).ToList().Count - 1;
                player.transform.GetChild(0).transform.rotation = Quaternion.Euler(rotationForPlayerMovements[indx]);
            }
            playerAnimation.Play("Walk");
            // The first non-path placeholder is the cell in mid-air where the guide found no
            // floor. The player walks off the edge onto it before the fall. This needs PlayerFell
            // to imply at least one placeholder, which holds because both are set in the same
            // branch.
            while (Vector3.Distance(player.transform.position, PlaceHolderBlocks.First().transform.position) >= 0.01f)
            {
                player.transform.position = Vector3.MoveTowards(player.transform.position, PlaceHolderBlocks.First().transform.position, movementSpeed * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
            yield return MakePlayerFallThenReturnToLand(player, PlaceHolderBlocks.First().transform.position, 8f);
        }

        //if we hit the exit make the gamemanager know so it can bring us to the next level
        if (HitExit)
        {
            StartCoroutine(gameManager.ExitLevel(IsLeftPortalExit));
        }

        //hacky fix in case a block clips on us during movment
        int includedLayers = ~((1 << 9) + (1 << 10));
        Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
        RaycastHit floor;
        // Only jump and climb cards can leave the player off a cell's surface, so only they get
        // the final settle onto the floor.
        if ((canClimb || canJump) && Physics.Raycast(floorRay, out floor, 10, includedLayers))
        {
            Vector3 floorPos = new Vector3(floor.transform.position.x, floor.transform.GetComponent<BoxCollider>().size.y + floor.transform.localPosition.y, floor.transform.position.z);
            // Only gaps of a full unit or more are corrected, so normal small offsets are left
            // alone.
            if (Vector3.Distance(playerMesh.transform.position, floorPos) >= 1)
            {
                while (Vector3.Distance(player.transform.position, floorPos) >= 0.01f)
                {
                    player.transform.position = Vector3.MoveTowards(player.transform.position, floorPos, movementSpeed * Time.deltaTime);
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        transform.position = new Vector3(player.transform.position.x, player.transform.position.y + guideY, player.transform.position.z); //set guide to were player is
        MovementBlocks.Clear(); //clear movement blocks
        //clear movements
        Movements.Clear();

        GuideOut = false; //show that the guide is not on the player anymore

        gameManager.GetComponent<GameManager>().hand.GetComponent<HandManager>().EnableCards(); //allow for cards to be enabled again

        playerIsMoving = false; //show other scripts that we are no longer moving
        BlockMarkers.Clear(); //clear all block markers off the map
    }

    /// <summary>
    /// Stands the player on top of the spawn block when it has a box collider. Otherwise the player
    /// goes to the spawn object's own position. The guide follows, guideY higher.
    /// </summary>
    public void Respawn() //used to respawn player
    {
        if (spawnPoint.GetComponent<BoxCollider>()) //set player to respawn point
        {
            player.transform.position = spawnPoint.transform.position + new Vector3(0, spawnPoint.GetComponent<BoxCollider>().size.y, 0);
        }
        else
        {
            player.transform.position = spawnPoint.transform.position;
        }
        player.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        transform.position = new Vector3(player.transform.position.x, player.transform.position.y + guideY, player.transform.position.z); //set the guide above the player
        transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        playerAnimation.Play("Idle_A");
    }

    /// <summary>
    /// An invisible, non-colliding cell one unit below the guide. It is a walk target over empty
    /// space, used for jumps and falls. With addToPath false it goes to PlaceHolderBlocks, which is
    /// only used as the target of a fall.
    /// </summary>
    public GameObject CreatePlaceHolderBlock(bool addToPath) //used to create a board to the equalivent of moving forward 
    {
        //create new guide block
        GameObject guideBlock = Instantiate(PlaceHolderCube, transform.position - new Vector3(0, 1f, 0), Quaternion.identity);
        guideBlock.GetComponent<MeshRenderer>().enabled = false;
        guideBlock.GetComponent<BoxCollider>().enabled = false;
        if (addToPath) //check to make sure this is suppose to be added to the movement blocks
        {
            MovementBlocks.Add(guideBlock);
        }
        else
        {
            PlaceHolderBlocks.Add(guideBlock);
        }
        return guideBlock;
    }

    /// <summary>
    /// Steps the guide along every move. The upper ray checks the guide's own height and the lower
    /// ray, 0.5 lower, checks the body. Only when both hit is the cell blocked. Otherwise the guide
    /// advances and looks down for floor. Layer 10 is ignored by these rays.
    /// </summary>
    public void MovePlayerGuide() //used to move the player guide and collect the needed guide information
    {
        bool Catch = false;
        foreach (GameObject item in MovementBlocks)
        {
            if (!item.GetComponent<MeshRenderer>().enabled)
            {
                Destroy(item);
            }
        }
        MovementBlocks.Clear();
        var moves = Movements;
        int mask = 1 << 10;
        int layerMask = ~mask;

        // Returns early at the first blocked cell for a card that can't climb, so later steps get
        // no cells or markers.
        for (int i = 0; i < moves.Where(x => true).ToList().Count; i++)
        {
            // The facing drives transform.forward, so the rays point the way this step goes.
            transform.rotation = Quaternion.Euler(rotationForPlayerMovements[i]);
            //----------------------------------------------------------------------------------------------------------------------------------------------------
            Ray ray = new Ray(transform.position + new Vector3(0, -0.5f, 0), transform.TransformDirection(Vector3.forward));

            Ray ray2 = new Ray(transform.position, transform.TransformDirection(Vector3.forward));
            RaycastHit hit;


            // Both rays must hit. A hit only on the upper ray, with open space at body height,
            // does not block.
            if (Physics.Raycast(ray2, out hit, 1f, layerMask) && Physics.Raycast(ray, 1f, layerMask))
            {
                Debug.Log(hit.transform.name ?? "");
                GuideMoved = false;
                if (hit.transform.gameObject.CompareTag("ExitPortal"))
                {
                    // Chooses which exit portal the level transition uses.
                    IsLeftPortalExit = hit.transform.name == "PortalExitLeft";
                    HitExit = true;
                }
                else if (hit.transform.gameObject.CompareTag("Ladder"))
                {
                    LadderCheck();
                }
                else if (canClimb)
                {
                    ClimbWall(moves[i]);
                }
                else
                {
                    // A sturdy card stops here without a marker or a stumble. A normal card marks
                    // the wall cell as invalid and is penalised after walking.
                    if (!isSturdy)
                    {
                        AddPathMarker(hit.transform.gameObject, invaildBlockPathObject, 0, moves[i]);
                        Stumbled = true;
                    }
                    return;
                }
            }//----------------------------------------------------------------------------------------------------------------------------------------------------
            else
            {

                transform.position += moves[i];
                Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
                // A jump card puts every step except the last in the air. The first step also
                // lifts the guide one unit, so the placeholder cells sit one higher. The last step
                // falls through to the normal floor search.
                if (canJump && i != moves.Where(x => true).ToList().Count - 1)
                {

                    //check for jump move mid player path to raise the designated block 1
                    if (i == 0)
                    {
                        transform.position += new Vector3(0, 1, 0);
                    }
                    GameObject guideBlock = CreatePlaceHolderBlock(true);
                    AddPathMarker(guideBlock, activeBlockPathObject, 0, new Vector3(0, 0, 0));
                }
                else
                {
                    if (Physics.Raycast(floorRay, out RaycastHit floor, playFallAmount, layerMask))
                    {
                        // A floor that is not walkable adds no cell or marker, but the guide still
                        // stays in the air at the advanced position.
                        if (floor.transform.gameObject.GetComponent<Cube>().walkable)
                        {
                            // Distance from the guide to the floor block. Above 2, for example a
                            // guide at y=3 over a block at y=0, the card steps through an arrow
                            // cell before dropping.
                            float valDiff = Vector3.Distance(transform.localPosition, floor.transform.localPosition);
                            // A sturdy card that would drop 3 or more units sets Catch, which
                            // marks every later floor as invalid.
                            if (isSturdy && Vector3.Distance(transform.position, floor.transform.position) >= 3)
                            {
                                Catch = true;
                            }
                            if (valDiff > 2 && !isSturdy)
                            {
                                GameObject guideBlock2 = CreatePlaceHolderBlock(true);
                                AddPathMarker(guideBlock2, ArrowBlockPathObject, 0, new Vector3(0, 0, 0));
                            }

                            GameObject newValidFloor = floor.transform.gameObject;

                            // Puts the guide guideY above the floor block's y, so the next rays
                            // start from the new standing height.
                            transform.localPosition = new Vector3(floor.transform.gameObject.transform.localPosition.x, floor.transform.GetComponent<BoxCollider>().transform.position.y + guideY, floor.transform.gameObject.transform.localPosition.z);



                            // After a fall or catch, later floors are only shown as invalid and
                            // are never walked.
                            if (PlayerFell || Catch)
                            {
                                AddPathMarker(floor.transform.gameObject, invaildBlockPathObject, 0, new Vector3(0, 0, 0));
                            }
                            else
                            {
                                MovementBlocks.Add(newValidFloor);
                                AddPathMarker(floor.transform.gameObject, activeBlockPathObject, 0, new Vector3(0, 0, 0));
                            }
                        }
                    }
                    else
                    {
                        // No floor within playFallAmount. A normal card falls here and a sturdy
                        // card is caught instead. Either way a non-path placeholder marks the
                        // spot.
                        if (!isSturdy)
                        {
                            PlayerFell = true;
                        }
                        else
                        {
                            Catch = true;
                            
                        }
                        GuideMoved = false;
                        GameObject guideBlock = CreatePlaceHolderBlock(false);
                        AddPathMarker(guideBlock, invaildBlockPathObject, 0, new Vector3(0, 0, 0));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Goes up one guideY at a time while something is ahead. Once the way is clear, it adds an
    /// upside-down arrow cell two units below and steps one unit along its facing, onto the block
    /// below.
    /// </summary>
    public void LadderCheck()
    {
        bool loop = true;
        while (loop)
        {
            //----------------------------------------------------------------------------------------------------------------------------------------------------
            Ray ray2 = new Ray(transform.position + new Vector3(0, 0, 0), transform.TransformDirection(Vector3.forward));
            RaycastHit hit;

            if (Physics.Raycast(ray2, out hit, 1f))
            {
                transform.position += new Vector3(0, guideY, 0);
            }
            else
            {
                GameObject guideBlock = Instantiate(PlaceHolderCube, transform.position - new Vector3(0, 2f, 0), Quaternion.identity);
                guideBlock.GetComponent<MeshRenderer>().enabled = false;
                guideBlock.GetComponent<BoxCollider>().enabled = false;
                MovementBlocks.Add(guideBlock);
                AddPathMarker(guideBlock, ArrowBlockPathObject, 180, new Vector3(0, 0, 0));
                // Steps along the guide's facing, as the check ray looks. The floor ray is only 1
                // long. If nothing is hit, floor.transform is null and this throws.
                transform.position += transform.TransformDirection(Vector3.forward);

                Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
                RaycastHit floor;
                Physics.Raycast(floorRay, out floor, 1f);
                MovementBlocks.Add(floor.transform.gameObject);
                AddPathMarker(floor.transform.gameObject, activeBlockPathObject, 0, new Vector3(0, 0, 0));
                loop = false;
            }
            //----------------------------------------------------------------------------------------------------------------------------------------------------
        }
    }

    /// <summary>
    /// Climbs while a wall is ahead. Something overhead stops the climb as a stumble. At the top it
    /// steps over by the move and lands on the floor within 2 units, if there is one.
    /// </summary>
    public void ClimbWall(Vector3 move)
    {
        bool loop = true;
        while (loop)
        {
            //----------------------------------------------------------------------------------------------------------------------------------------------------
            Ray ray2 = new Ray(transform.position + new Vector3(0, 0, 0), transform.TransformDirection(Vector3.forward));
            Ray ray3 = new Ray(transform.position + new Vector3(0, 0, 0), transform.TransformDirection(Vector3.up));

            int mask = 1 << 10;
            int layerMask = ~mask;
            RaycastHit hit;

            if (Physics.Raycast(ray2, out hit, 1f))
            {
                // Something directly above blocks the climb: the climb stops on an invalid marker
                // one unit up.
                if (Physics.Raycast(ray3, out RaycastHit hit2, 1f, layerMask))
                {
                    AddPathMarker(hit2.transform.gameObject, invaildBlockPathObject, 0, new Vector3(0, 1, 0));
                    GameObject guideBlock = CreatePlaceHolderBlock(true);
                    AddPathMarker(guideBlock, activeBlockPathObject, 0, new Vector3(0, 0, 0));
                    Stumbled = true;
                    return;
                }
                else
                {
                    transform.position += new Vector3(0, 1, 0);
                }

            }
            else
            {
                GameObject guideBlock = Instantiate(PlaceHolderCube, transform.position - new Vector3(0, 2f, 0), Quaternion.identity);
                guideBlock.GetComponent<MeshRenderer>().enabled = false;
                guideBlock.GetComponent<BoxCollider>().enabled = false;
                MovementBlocks.Add(guideBlock);
                AddPathMarker(guideBlock, ArrowBlockPathObject, 180, new Vector3(0, 0, 0));
                print(move);
                transform.position += move;

                Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
                RaycastHit floor;
                // With no floor within 2 the path ends over the drop; the walk then settles the
                // player onto the floor below.
                if (Physics.Raycast(floorRay, out floor, 2f, layerMask))
                {
                    MovementBlocks.Add(floor.transform.gameObject);
                    AddPathMarker(floor.transform.gameObject, activeBlockPathObject, 0, new Vector3(0, 0, 0));
                }
                loop = false;
            }
            //----------------------------------------------------------------------------------------------------------------------------------------------------
        }
    }

    /// <summary>
    /// Triangle area from the absolute shoelace formula. For (0,0), (2,0), (0,2) it is 2.
    /// </summary>
    static double Area(float x1, float y1, float x2, float y2, float x3, float y3)
    {

        return Math.Abs((x1 * (y2 - y3) +

                        x2 * (y3 - y1) +

                        x3 * (y1 - y2)) / 2.0);
    }

    /// <summary>
    /// Expects 8 floats: three triangle corners, then the test point. The point is inside when the
    /// three sub-triangles add up to the whole, within a small tolerance for float rounding.
    /// </summary>
    static bool IsInside(float[] array)
    {
        float[] tri1 = new float[] { array[0], array[1], array[2], array[3], array[4], array[5] };
        float[] tri2 = new float[] { array[6], array[7], array[2], array[3], array[4], array[5] };
        float[] tri3 = new float[] { array[0], array[1], array[6], array[7], array[4], array[5] };
        float[] tri4 = new float[] { array[0], array[1], array[2], array[3], array[6], array[7] };

        double areaTri1 = Area(tri1[0], tri1[1], tri1[2], tri1[3], tri1[4], tri1[5]);
        double areaTri2 = Area(tri2[0], tri2[1], tri2[2], tri2[3], tri2[4], tri2[5]);
        double areaTri3 = Area(tri3[0], tri3[1], tri3[2], tri3[3], tri3[4], tri3[5]);
        double areaTri4 = Area(tri4[0], tri4[1], tri4[2], tri4[3], tri4[4], tri4[5]);

        return Math.Abs(areaTri1 - (areaTri2 + areaTri3 + areaTri4)) < 0.0001;
    }

    /// <summary>
    /// Splits the controller mesh into four triangles built from fixed vertex indices, and tests
    /// the mouse's hit point in the x/z plane. This needs a mesh with at least 121 vertices in that
    /// layout. The top triangle returns Bottom and the bottom triangle returns Top, and the rest of
    /// the code relies on this mapping.
    /// </summary>
    private MouseDirections FindMouseOnScreen()
    {
        Vector3 mousePos = Input.mousePosition;
        if (movementController.GetComponent<MeshCollider>().Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f))
        {
            float mouseX = hit.point.x;
            float mouseZ = hit.point.z;

            Vector3 leftPos = movementController.transform.TransformPoint(movementController.GetComponent<MeshFilter>().mesh.vertices[60]);
            Vector3 rightPos = movementController.transform.TransformPoint(movementController.GetComponent<MeshFilter>().mesh.vertices[0]);
            Vector3 topPos = movementController.transform.TransformPoint(movementController.GetComponent<MeshFilter>().mesh.vertices[110]);
            Vector3 botPos = movementController.transform.TransformPoint(movementController.GetComponent<MeshFilter>().mesh.vertices[10]);
            Vector3 middlePos = movementController.transform.TransformPoint(movementController.GetComponent<MeshFilter>().mesh.vertices[120]);

            float leftX = leftPos.x;
            float leftZ = leftPos.z;

            float rightX = rightPos.x;
            float rightZ = rightPos.z;

            float topX = topPos.x;
            float topZ = topPos.z;

            float botX = botPos.x;
            float botZ = botPos.z;

            float middleX = middlePos.x;
            float middleZ = middlePos.z;

            float[] left = new float[] { middleX, middleZ, botX, botZ, leftX, leftZ, mouseX, mouseZ };
            float[] right = new float[] { rightX, rightZ, topX, topZ, middleX, middleZ, mouseX, mouseZ };
            float[] bottom = new float[] { rightX, rightZ, botX, botZ, middleX, middleZ, mouseX, mouseZ };
            float[] top = new float[] { topX, topZ, middleX, middleZ, leftX, leftZ, mouseX, mouseZ };

            if (IsInside(left))
            {
                return MouseDirections.Left;
            }
            else if (IsInside(right))
            {
                return MouseDirections.Right;
            }
            else if (IsInside(top))
            {
                return MouseDirections.Bottom;
            }
            else if (IsInside(bottom))
            {
                return MouseDirections.Top;
            }
        }
        else
        {
            return MouseDirections.None;
        }

        return MouseDirections.None;
    }

    /// <summary>
    /// Maps each move from the card's frame onto the chosen screen side and appends the matching
    /// facing. The caller must clear rotationForPlayerMovements first, because this only appends.
    /// For None, nothing is added.
    /// </summary>
    private List<Vector3> RotateMovesAroundPlayer(List<Vector3> moves, MouseDirections dir)
    {
        List<Vector3> rotatedMoves = new List<Vector3>();
        // Index 0 pairs +z with facing 0, 1 pairs -z with 180, 2 pairs -x with -90, and 3 pairs +x
        // with 90. Each move and facing below is taken at the same index.
        List<Vector3> possibleMoves = new List<Vector3> { new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(1, 0, 0) };
        List<Vector3> possibleRotations = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 180, 0), new Vector3(0, -90, 0), new Vector3(0, 90, 0) };

        if (dir == MouseDirections.Top)
        {
            foreach (var move in moves)
            {
                if (move.z == 1) //forward
                {
                    rotatedMoves.Add(possibleMoves[0]);
                    rotationForPlayerMovements.Add(possibleRotations[0]);
                }
                else if (move.z == -1) //backward
                {
                    rotatedMoves.Add(possibleMoves[1]);
                    rotationForPlayerMovements.Add(possibleRotations[1]);
                }
                else if (move.x == -1) //left
                {
                    rotatedMoves.Add(possibleMoves[2]);
                    rotationForPlayerMovements.Add(possibleRotations[2]);
                }
                else if (move.x == 1) //right
                {
                    rotatedMoves.Add(possibleMoves[3]);
                    rotationForPlayerMovements.Add(possibleRotations[3]);
                }
            }

        }
        else if (dir == MouseDirections.Bottom)
        {
            foreach (var move in moves)
            {
                if (move.z == 1) //forward
                {
                    rotatedMoves.Add(possibleMoves[1]);
                    rotationForPlayerMovements.Add(possibleRotations[1]);
                }
                else if (move.z == -1) //backward
                {
                    rotatedMoves.Add(possibleMoves[0]);
                    rotationForPlayerMovements.Add(possibleRotations[0]);
                }
                else if (move.x == 1) //left
                {
                    rotatedMoves.Add(possibleMoves[2]);
                    rotationForPlayerMovements.Add(possibleRotations[2]);
                }
                else if (move.x == -1) //right
                {
                    rotatedMoves.Add(possibleMoves[3]);
                    rotationForPlayerMovements.Add(possibleRotations[3]);
                }
            }

        }
        else if (dir == MouseDirections.Left)
        {
            foreach (var move in moves)
            {
                if (move.z == 1) //forward
                {
                    rotatedMoves.Add(possibleMoves[2]);
                    rotationForPlayerMovements.Add(possibleRotations[2]);
                }
                else if (move.z == -1) //backward
                {
                    rotatedMoves.Add(possibleMoves[3]);
                    rotationForPlayerMovements.Add(possibleRotations[3]);
                }
                else if (move.x == 1) //left
                {
                    rotatedMoves.Add(possibleMoves[0]);
                    rotationForPlayerMovements.Add(possibleRotations[0]);
                }
                else if (move.x == -1) //right
                {
                    rotatedMoves.Add(possibleMoves[1]);
                    rotationForPlayerMovements.Add(possibleRotations[1]);
                }
            }

        }
        else if (dir == MouseDirections.Right)
        {
            foreach (var move in moves)
            {
                if (move.z == 1) //forward
                {
                    rotatedMoves.Add(possibleMoves[3]);
                    rotationForPlayerMovements.Add(possibleRotations[3]);
                }
                else if (move.z == -1) //backward
                {
                    rotatedMoves.Add(possibleMoves[2]);
                    rotationForPlayerMovements.Add(possibleRotations[2]);
                }
                else if (move.x == 1) //left
                {
                    rotatedMoves.Add(possibleMoves[1]);
                    rotationForPlayerMovements.Add(possibleRotations[1]);
                }
                else if (move.x == -1) //right
                {
                    rotatedMoves.Add(possibleMoves[0]);
                    rotationForPlayerMovements.Add(possibleRotations[0]);
                }
            }

        }
        return rotatedMoves;
    }

    /// <summary>
    /// Picks a flip side from the half of the screen the mouse is in. The axes follow the camera's
    /// yaw quadrant: yaw from 45 to 135 swaps x and z. Exact multiples of 45 keep the default
    /// order. lastDir stops a side from being re-applied every frame.
    /// </summary>
    private void MouseFlip(List<Vector3> moves) //used to flip movements to one of the other choose more
    {
        Vector3 firstMove = moves[0];
        Vector3 mousePos = Input.mousePosition;
        List<Vector3> check = new List<Vector3> { new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(-1, 0, 0) };
        float camRot = cam.transform.rotation.eulerAngles.y;

        if (camRot > 45 && camRot < 135)
        {
            check = new List<Vector3> { check[2], check[3], check[1], check[0] };
        }
        else if (camRot > 225 && camRot < 315)
        {
            check = new List<Vector3> { check[3], check[2], check[0], check[1] };
        }
        else if (camRot > 135 && camRot < 225)
        {
            check = new List<Vector3> { check[1], check[0], check[3], check[2] };
        }

        if ((firstMove == check[0]) || (firstMove == check[1]))
        {
            if (mousePos.x < Screen.width / 2)
            {
                if (lastDir != MouseDirections.Left)
                {
                    lastDir = MouseDirections.Left;
                    FlipMovement(check[3]);
                }
            }
            else if (mousePos.x > Screen.width / 2)
            {
                if (lastDir != MouseDirections.Right)
                {
                    lastDir = MouseDirections.Right;
                    FlipMovement(check[2]);
                }
            }
        }
        else if ((firstMove == check[2]) || (firstMove == check[3]))
        {
            if (mousePos.y < Screen.height / 2)
            {
                if (lastDir != MouseDirections.Bottom)
                {
                    lastDir = MouseDirections.Bottom;
                    FlipMovement(check[1]);
                }
            }
            else if (mousePos.y > Screen.height / 2)
            {
                if (lastDir != MouseDirections.Top)
                {
                    lastDir = MouseDirections.Top;
                    FlipMovement(check[0]);
                }
            }
        }
    }

    /// <summary>
    /// True when the path mixes directions; a single-direction path has nothing to flip. Throws on
    /// an empty list.
    /// </summary>
    private bool FlipableCheck(List<Vector3> Movements)
    {
        Vector3 first = Movements[0];
        foreach (var item in Movements)
        {
            if (item != first)
            {
                return true;
            }
        }
        return false;
    }

    private void ChangeOriginalMovements() //used to change or update original movements 
    {
        List<Vector3> tempOrgMove = new List<Vector3>(); //make a new list to hold rotated movements
        foreach (Vector3 move in OriginalMovements)
        {
            if (OriginalMovements[0].x != 0)
            {
                tempOrgMove.Add(new Vector3(move.x, 0, -move.z));
            }
            else if (move.x == 1)
            {
                tempOrgMove.Add(new Vector3(-1, 0, 0));
            }
            else if (move.x == -1)
            {
                tempOrgMove.Add(new Vector3(1, 0, 0));
            }
            else
            {
                tempOrgMove.Add(move);
            }
        }
        OriginalMovements = tempOrgMove;
    }

    /// <summary>
    /// Despite the name, only x and y are tested, and they must lie strictly between range[0] and
    /// range[1].
    /// </summary>
    private bool InRange3D(Vector3 point, List<float> range) //checks to see if a point is in a given range
    {
        bool done = false; //holds check to see if we have looped through all floating point numbers

        foreach (float cords in new List<float> { point.x, point.y }) //loop through floating point of the given point
        {
            if (range[0] < cords && cords < range[1]) //if in bounds of our check set the check to true
            {
                done = true; //show that we are in bounds of the check
            }
            else
            {
                return false; //show that we are not within the bounds of range of point
            }
        }
        return done;
    }

    /// <summary>
    /// After a pause, waits an extra playerCardPickWaitTime so the walk doesn't resume right away.
    /// </summary>
    IEnumerator WaitForPlayCanMove() //used to make sure game pauses if its require
    {
        bool loopHasRun = false; //bool to see if the while loop has run

        while (stopPlayer) //loop while we need to pause game
        {
            loopHasRun = true; //show that while loop has run
            yield return null; //end loop for resume game
        }
        if (loopHasRun) //check to see if while loop has ran
        {
            yield return new WaitForSeconds(gameManager.playerCardPickWaitTime);
        } 
    }

    /// <summary>
    /// Drops 10 units below the start, jumps to 10 above the spawn surface and lowers onto it, then
    /// costs 1 health. Without a box collider on the spawn point, the player is moved there at once
    /// before the fall starts.
    /// </summary>
    IEnumerator MakePlayerFallThenReturnToLand(GameObject objectToMove, Vector3 start, float speed) //used to make player fall and then return to land
    {
        playerAnimation.SetBool("Walking", true);

        Vector3 end = new Vector3();
        //set players end after falling
        if (spawnPoint.GetComponent<BoxCollider>())
        {
            end = spawnPoint.transform.position + new Vector3(0, spawnPoint.GetComponent<BoxCollider>().size.y, 0);
        }
        else
            end = player.transform.position = spawnPoint.transform.position;

        RemoveAllPathMarker(); //collect all the blocks that we ran into

        objectToMove.transform.position = start; //set starting pos of player

        Vector3 mid1 = new Vector3(start.x, start.y - 10f, start.z);
        Vector3 mid2 = new Vector3(end.x, end.y + 10f, end.z);

        while (Vector3.Distance(objectToMove.transform.position, mid1) >= 0.01f)
        {
            objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, mid1, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        objectToMove.transform.position = mid2;

        while (Vector3.Distance(objectToMove.transform.position, end) >= 0.01f)
        {
            objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, end, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        gameManager.RemoveHealth(1); //lose health for falling

        playerAnimation.SetBool("Walking", false);
        Respawn(); //respawn player on to spawn point if neccesary

        PlayerFell = false; //set player fell back to false
    }

    /// <summary>
    /// Falls toward 100 below for as long as the world collider moves, choosing a new spawn each
    /// frame. It then lands as in MakePlayerFallThenReturnToLand. makingPlayerFall blocks Update
    /// from starting another fall meanwhile.
    /// </summary>
    IEnumerator MakePlayerFallWithWorld(GameObject objectToMove, Vector3 start, float speed) //used to make player fall and then return to land
    {
        makingPlayerFall = true;

        Debug.Log("Make Player fall!");
        playerAnimation.SetBool("Walking", true);
        Vector3 mid1 = new Vector3(start.x, start.y - 100f, start.z);

        RemoveAllPathMarker(); //collect all the blocks that we ran into

        objectToMove.transform.position = start; //set starting pos of player

        while (worldCollider.GetComponent<WorldCollider>().m_Moving)
        {
            objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, mid1, speed * Time.deltaTime);
            Debug.Log("World Collider is moving!");
            yield return new WaitForEndOfFrame();
            FindNewSpawn();
        }

        Vector3 end;
        //set players end after falling
        if (spawnPoint.GetComponent<BoxCollider>() != null)
        {
            end = spawnPoint.transform.position + new Vector3(0, spawnPoint.GetComponent<BoxCollider>().size.y, 0);
        }
        else
        {
            end = spawnPoint.transform.position;
        }
        Vector3 mid2 = new Vector3(end.x, end.y + 10f, end.z);

        objectToMove.transform.position = mid2;

        while (Vector3.Distance(objectToMove.transform.position, end) >= 0.01f)
        {
            objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, end, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        gameManager.RemoveHealth(1); //lose health for falling

        playerAnimation.SetBool("Walking", false);
        Respawn(); //respawn player on to spawn point if neccesary

        makingPlayerFall = false;
    }

    public void Start() //used for initilazition of needed variables for PlayerGuide.cs on the first run
    {
        worldCollider = gameManager.worldCollider;
    }

    /// <summary>
    /// Sets the spawn point to whatever is under the guide. If the ray hits nothing,
    /// floor.transform is null and this throws.
    /// </summary>
    public void Init(GameManager gm, Camera c) //used for initilazition of needed variables for PlayerGuide.cs on switching levels
    {
        cam = c;
        gameManager = gm;
        //used to set current spawnpoint
        Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
        Physics.Raycast(floorRay, out RaycastHit floor, 100);
        spawnPoint = floor.transform.gameObject;

        playerAnimation = playerMesh.GetComponent<Animator>(); //set up animaions for player animation
        playerAnimation.speed = animationSpeed; //set animation speed
    }

    public void Update() //Main update function
    {       
        // The floor check only runs while idle. Otherwise falls started here would overlap the
        // walk or the exit.
        if (!playerIsMoving && !GuideOut && !makingPlayerFall && !atExitPortal)
        {
            CheckForFloor();
        }

        //for when the player is respawned into a new level check check to see if they have a placement
        if (newLevelLoad)
        {
            Respawn();
            newLevelLoad = false;
        }
    }

    /// <summary>
    /// Runs one card play over several frames: it builds the steps, previews them facing the mouse,
    /// then loops once a frame until a confirm walks the path or a right-click cancels. With
    /// skipPick, the walk starts on the first pass. callback is only called on cancel.
    /// </summary>
    public IEnumerator CreateMovement(List<CardGame.Direction> moves, bool Jump, bool Sturdy, bool climb, Action<bool> callback, bool skipPick = false)
    {
        Debug.Log("Creating movement");

        //updates player action
        canJump = Jump;
        isSturdy = Sturdy;
        canClimb = climb;

        ResetGuide(); //resets guide

        Movements.Clear(); //clears out all information related to previous actions of the player

        rotationForPlayerMovements.Clear();

        if (moves != null)
        {
            foreach (var move in moves)
            {
                if (move == CardGame.Direction.Up)
                {
                    Movements.Add(new Vector3(0, 0, 1));
                    rotationForPlayerMovements.Add(new Vector3(0, 0, 0));
                }
                else if (move == CardGame.Direction.Down)
                {
                    Movements.Add(new Vector3(0, 0, -1));
                    rotationForPlayerMovements.Add(new Vector3(0, 180, 0));
                }
                else if (move == CardGame.Direction.Left)
                {
                    Movements.Add(new Vector3(-1, 0, 0));
                    rotationForPlayerMovements.Add(new Vector3(0, -90, 0));
                }
                else if (move == CardGame.Direction.Right)
                {
                    Movements.Add(new Vector3(1, 0, 0));
                    rotationForPlayerMovements.Add(new Vector3(0, 90, 0));
                }
            }
            Debug.Log("Movement created!");
        }

        currentStage = TurnStages.RoationPick; //resets current stage of the game for movement choose 

        // This shares the list object, so any in-place change to Movements before it is reassigned
        // also changes OriginalMovements.
        OriginalMovements = Movements;

        if (!GuideMoved)
        {
            rotationForPlayerMovements.Clear(); //clear our rotations for when moves them
            Movements = RotateMovesAroundPlayer(OriginalMovements, FindMouseOnScreen()); //conforms to camera after roadtion
            GuideMoved = true;
            MoveGuide();
            GuideOut = true;
        }

        bool playerNotMoved = true; //check to see if player has not moved
        while (playerNotMoved) //keep looping till player has moved
        {
            if (skipPick)
            {
                Debug.Log("Player is moving!");
                yield return StartCoroutine(MovePlayerDownPath());
                GuideMoved = false;

                currentStage = TurnStages.CardPick;
                playerNotMoved = false;
            }

            if (currentStage == TurnStages.RoationPick) //first phase used to let player pick arrow direction we dont need to convert the actions itself to this just to change the view
            {

                // Also skipped for an empty path, because FlipableCheck reads the first element.
                if (Movements.Count > 0) //check for a wall clibm so we dont need to check more complex stuff
                {
                    if (FlipableCheck(Movements))
                    {
                        if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.F)) //default flip
                        {
                            DefaultFlipMovement();
                            AudioManager.Instance.PlaySFX("Turn");
                        }
                    }
                }

                MouseDirections NewDir = FindMouseOnScreen();
                    
                // Each new screen side re-rotates from OriginalMovements.
                if (NewDir != lastDir && OriginalMovements != null && NewDir != MouseDirections.None)
                {
                    ResetGuide();

                    rotationForPlayerMovements.Clear(); //clear our rotations for when moves them

                    Movements = RotateMovesAroundPlayer(OriginalMovements, NewDir);
                    MoveGuide();
                    lastDir = NewDir;
                    AudioManager.Instance.PlaySFX("Turn");
                }

                // This is a held button, not a click, so a click that is still down when the card
                // is played confirms at once.
                if (Input.GetMouseButton(0))
                {
                    currentStage = TurnStages.EndTurn;
                    AudioManager.Instance.PlaySFX("Forward");
                }
            }
            else if (currentStage == TurnStages.FlipPick) //seconds phase used to let player pick a way to flip the motions
            {
                if (FlipableCheck(Movements))
                {
                    MouseFlip(Movements);

                    if (Input.GetMouseButtonDown(0))
                    {
                        currentStage = TurnStages.EndTurn;
                    }
                }
                else
                {
                    currentStage = TurnStages.EndTurn;
                }
            }
            else if (currentStage == TurnStages.EndTurn) //third phase to let the game know that the player is done with there turn
            {
                if (!playerIsMoving)
                {
                    Debug.Log("Player is moving!");
                    yield return StartCoroutine(MovePlayerDownPath());
                    GuideMoved = false;
                }
                currentStage = TurnStages.CardPick;
                playerNotMoved = false;
            }

            // lockedIn blocks cancelling. Right-click in FlipPick goes back to RoationPick. In
            // RoationPick it throws the card back, clears the path and ends the loop.
            if (Input.GetMouseButtonDown(1) && !gameManager.GetComponent<GameManager>().lockedIn)
            {
                if (currentStage == TurnStages.CardPick)
                {

                    currentStage = TurnStages.CardPick;
                    
                }
                else if (currentStage == TurnStages.RoationPick)
                {
                    currentStage = TurnStages.CardPick;
                    ResetGuide(); //reset blocks
                    Movements.Clear();

                    rotationForPlayerMovements.Clear(); //clear our rotations for when moves them

                    playerNotMoved = false;
                    callback(false); //notify when card is done playing

                    AudioManager.Instance.PlaySFX("Backward");
                }
                else if (currentStage == TurnStages.FlipPick)
                {
                    currentStage = TurnStages.RoationPick;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Starts a world fall when nothing on the layers other than 9 and 10 lies within 10 units
    /// below the guide.
    /// </summary>
    public void CheckForFloor()
    {
        int mask2 = 1 << 10;
        int layerMask2 = ~(mask2 + (1 << 9));
        Ray floorRay = new Ray(transform.position, transform.TransformDirection(Vector3.down));
        if (!Physics.Raycast(floorRay, out RaycastHit floor, 10, layerMask2))
        {
            Debug.Log("No Floor under player!");
            StartCoroutine(MakePlayerFallWithWorld(player, player.transform.position, 8f));
        }
    }

    /// <summary>
    /// Only respawn points beyond the world collider in +z count, and the closest to the player
    /// wins. A point named "Respawn" hands over its parent as the spawn. If none qualify, the spawn
    /// is unchanged.
    /// </summary>
    public void FindNewSpawn()
    {
        GameObject[] spawnPointCheck = GameObject.FindGameObjectsWithTag("Respawn");

        List<GameObject> respawnPointsInFront = new List<GameObject>();

        foreach (var item in spawnPointCheck)
        {
            if (item.transform.position.z > worldCollider.transform.position.z)
            {
                respawnPointsInFront.Add(item);
            }
        }

        GameObject closestObject = null; // Variable to store the object closest to the player
        float closestDistance = float.MaxValue; // Variable to store the distance of the closest object

        foreach (GameObject obj in respawnPointsInFront)
        {
            float distance = Vector3.Distance(obj.transform.position, player.transform.position);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestObject = obj;
            }
        }

        if (closestObject != null)
        {
            if (closestObject.transform.name == "Respawn")
            {
                spawnPoint = closestObject.transform.parent.gameObject;
                Debug.Log("Closest object: " + closestObject.transform.parent.name);
            }
            else
                spawnPoint = closestObject.transform.gameObject;
        }
        else
        {
            Debug.Log("No suitable respawn object found.");
        }
    }
}
