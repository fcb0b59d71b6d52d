/*
 * Tests what happens when a turn ends on a level built by StartLevel. The world collider advances,
 * strips colliders from the cubes it passes, and those cubes later crumble and are destroyed. A
 * player left without floor falls and is respawned at the nearest point ahead at a cost of one
 * health. It also times a single cube's crumble and checks that an UnstableCollider only shakes
 * the cubes inside it.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The end of a turn: the world collider moves on and crumbles the board behind it.
/// </summary>
public class TurnEndTests : GameTest
{
    /// <summary>
    /// Reads whether the BoxCollider of the block at (x, 0, z) is enabled.
    /// </summary>
    private static bool HasCollider(LevelScene scene, int x, int z) => scene.blocks[new Vector3(x, 0, z)].GetComponent<BoxCollider>().enabled;

    [Fact]
    public void TurnEndCrumblesTheCubesBehind()
    {
        // The block at (2,0,0) is tagged ExitPortal, and it is the one block in row 0 that keeps
        // its collider.
        var scene = StartLevel(s => s.blocks[new Vector3(2, 0, 0)].tag = "ExitPortal");
        Play(scene, CardIn(scene, scene.step));
        RunUntil(() => !scene.worldCollider.m_Moving);
        float stoppedAt = scene.worldCollider.transform.position.z;
        Frames(20);

        Assert.Equal(stoppedAt, scene.worldCollider.transform.position.z);
        // The collider stops within 0.1 of z 1, three units on from -2, and stays there for the
        // next 20 frames.
        Assert.InRange(stoppedAt, -2f + 2.9f, -2f + 3.1f);
        for (int x = -2; x <= 1; x++)
        {
            Assert.False(HasCollider(scene, x, 0));
            Assert.False(HasCollider(scene, x, 1));
            Assert.True(HasCollider(scene, x, 3));
        }
        Assert.True(HasCollider(scene, 2, 0));

        Frames(600);

        // A destroyed Unity object compares equal to null, which shows that the cubes behind,
        // including the portal, have been removed.
        Assert.True(scene.blocks[new Vector3(2, 0, 0)] == null);
        Assert.True(scene.blocks[new Vector3(0, 0, 1)] == null);
        Assert.False(scene.blocks[new Vector3(0, 0, 3)] == null);
        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);
        Assert.Equal(10, scene.gameManager.health);
    }

    [Fact]
    public void PlayerWithoutFloorFallsWithTheWorldOntoTheNearestRespawnAhead()
    {
        var scene = StartLevel();

        scene.worldCollider.EndTurn();
        RunUntil(() => scene.player.transform.position.y < 0);
        RunUntil(() => !scene.worldCollider.m_Moving);
        Frames(300);

        Assert.Equal(new Vector3(0, 1, 3), scene.player.transform.position);
        // Health drops from 10 to 9 for the fall, and the player lands at (0,1,3).
        Assert.Equal(9, scene.gameManager.health);
        Assert.Contains("No Floor under player!", log);
    }

    [Fact]
    public void CrumblingCubeWaitsShakesFallsAndIsGone()
    {
        var scene = StartLevel();
        GameObject block = scene.blocks[new Vector3(2, 0, 6)];
        Rigidbody body = block.GetComponent<Rigidbody>();

        block.GetComponent<Cube>().CrumbleCube();
        // For 245 frames the cube keeps still with gravity off. By frame 255 gravity is on and it
        // has moved, it still exists at frame 490, and it is destroyed by frame 510.
        Frames(245);
        Assert.False(body.useGravity);
        Assert.Equal(new Vector3(2, 0, 6), block.transform.position);

        Frames(10);
        Assert.True(body.useGravity);
        Assert.NotEqual(new Vector3(2, 0, 6), block.transform.position);
        Frames(235);
        Assert.False(block == null);
        Frames(20);
        Assert.True(block == null);
    }

    [Fact]
    public void CubesInAnUnstableAreaShakeAndSettleBack()
    {
        var scene = StartLevel();
        var unstable = new GameObject("Unstable").AddComponent<UnstableCollider>();
        unstable.transform.position = new Vector3(2, 0.5f, 5);
        // The area sits at (2,0.5,5) with layer mask 1, so only the cube at (2,0,5) shakes while
        // its neighbour at x 1 stays put.
        unstable.m_LayerMask = 1;
        GameObject shaking = scene.blocks[new Vector3(2, 0, 5)];
        GameObject beside = scene.blocks[new Vector3(1, 0, 5)];

        bool moved = false;
        for (int i = 0; i < 20; i++)
        {
            Engine.RunFrame();
            Vector3 offset = shaking.transform.position - new Vector3(2, 0, 5);
            moved |= offset.sqrMagnitude > 0;
            // Each frame the shaking cube stays within 0.1 of its start, and the 1e-5 allows for
            // float rounding.
            Assert.True(offset.magnitude <= 0.1f + 1e-5f);
        }
        Assert.True(moved);
        Assert.Equal(new Vector3(1, 0, 5), beside.transform.position);

        // Once the area is deactivated the cube returns exactly to (2,0,5) and its Crumble
        // component is disabled.
        unstable.gameObject.SetActive(false);
        Frames(20);
        Assert.Equal(new Vector3(2, 0, 5), shaking.transform.position);
        Assert.False(shaking.GetComponent<Crumble>().enabled);
    }
}
