/*
 * Simulates a box-shaped entity in the block world. Each fixed update runs input, subclass logic,
 * then physics that turns movement into velocity, applies gravity and friction, and moves the box
 * one axis at a time (x, then y, then z) against the collision bounds of blocks within three
 * cells. After a landing, sideways hits on x or z may lift the entity onto a ledge up to maxStep
 * high. Every entity adds itself to World.entities on construction; removal is only flagged and
 * carried out in a batch after the per-frame pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class Entity
{

    /// <summary>
    /// pos is the low corner of the box, which spans pos to pos + (width, height, width).
    /// </summary>
    public Vector3 pos = new Vector3(15.1f, 50.1f, 15.2f);
    public Vector3 vel = new Vector3(0, 0, 0);
    /// <summary>
    /// Desired horizontal direction; x feeds vel.x and y feeds vel.z.
    /// </summary>
    public Vector2 movement = Vector2.zero;
    /// <summary>
    /// Acceleration per second from movement: with 100 and delta 0.02, a unit movement adds 2 to
    /// speed.
    /// </summary>
    public float walkForce = 100f;
    public float maxSpeed = 5f;
    /// <summary>
    /// Highest rise, in blocks, that a sideways hit can climb after landing.
    /// </summary>
    public float maxStep = 0.6f;
    public float jumpForce = 8f;
    public float gravity = 15f;

    public bool onGround;

    /// <summary>
    /// Velocity is divided by (1 + friction × delta) each update: with 10 and delta 0.02,
    /// horizontal speed is divided by 1.2. A vertical value of 0 leaves vertical speed untouched.
    /// </summary>
    public float horizontalFriction = 10f;
    public float verticalFriction = 0f;

    public float reach = 8f;
    public float width = 0.8f;
    public float height = 1.8f;
    public float yaw = Mathf.PI / 4f;
    public float pitch = 0f;


    public bool left;
    public bool right;
    public bool up;
    public bool down;
    public bool jump;
    public bool shouldBeRemoved = false;

    /// <summary>
    /// Adds itself to World.entities and calls Start; an override of Start runs before the derived
    /// constructor's body.
    /// </summary>
    public Entity(Vector3 pos)
    {
        this.pos = pos;
        World.entities.Add(this);
        Start();
    }

    public virtual void Start()
    {

    }

    /// <summary>
    /// Only flags the entity; it stops being updated at once and leaves World.entities in
    /// DoAllEntityRemovals, so the list is not changed while it is being iterated.
    /// </summary>
    public void Remove()
    {
        shouldBeRemoved = true;
    }

    /// <summary>
    /// Fixed order: input, subclass logic, physics, then post-physics logic that sees the resolved
    /// position and onGround.
    /// </summary>
    public void CustomUpdate(float delta)
    {
        GetInput(delta);
        Update(delta);
        UpdatePosition(delta);
        PostUpdate(delta);

    }

    public virtual void UpdateEveryFrame(float delta)
    {

    }

    public virtual void GetInput(float delta)
    {

    }
    public virtual void Update(float delta)
    {

    }
    public virtual void PostUpdate(float delta)
    {

    }

    /// <summary>
    /// Works only when onGround is set from the last physics step; otherwise nothing changes and
    /// jump stays set.
    /// </summary>
    public void Jump()
    {
        if (onGround)
        {
            vel.y = jumpForce;
            jump = false;
        }
    }

    public void UpdatePosition(float delta)
    {
        // Speed is capped before gravity and friction, so friction can still bring it below
        // maxSpeed in the same step; e.g. horizontal (6, 8) has magnitude 10 and is scaled to (3,
        // 4) at maxSpeed 5.
        Vector2 movement = this.movement * walkForce * delta;
        this.vel.x += movement.x;
        this.vel.z += movement.y;
        Vector2 horizontalVel = new Vector2(this.vel.x, this.vel.z);
        if (horizontalVel.magnitude > maxSpeed)
        {
            horizontalVel.Normalize();
            horizontalVel *= maxSpeed;
            this.vel.x = horizontalVel.x;
            this.vel.z = horizontalVel.y;
        }
        this.vel.y -= gravity * delta;
        this.vel.y /= (1f + verticalFriction * delta);
        this.vel.x /= (1f + horizontalFriction * delta);
        this.vel.z /= (1f + horizontalFriction * delta);



        //Collisions
        this.onGround = false;

        // onGround is set only by a downward hit below, so it is false after any step without one.
        // oldPos is kept as the base for the step-up height.
        Vector3 oldPos = this.pos;

        List<Block> collidedBlocks = new List<Block>();
        List<int> collidedY = new List<int>();
        List<Block> collidedBlocksZ = new List<Block>();
        List<int> collidedYZ = new List<int>();

        Vector3 newPos = pos + vel * delta;
        // Copy of the target before any clamping; step-up takes its x or z so the entity can keep
        // the horizontal motion a ledge stopped.
        Vector3 oldMaxStepPosition = newPos;
        // Axes resolve in turn, and each result is written to pos before the next, so later axes
        // test from the already corrected position. Only blocks within three cells of pos are
        // scanned.
        for (int axis = 0; axis < 3; axis++)
        {
            for (int ix = Mathf.FloorToInt(pos.x - 3.0f); ix <= Mathf.FloorToInt(pos.x + 3.0f); ix++)
            {
                for (int iy = Mathf.FloorToInt(pos.y - 3.0f); iy <= Mathf.FloorToInt(pos.y + 3.0f); iy++)
                {
                    for (int iz = Mathf.FloorToInt(pos.z - 3.0f); iz <= Mathf.FloorToInt(pos.z + 3.0f); iz++)
                    {
                        Block block = World.GetBlock(ix, iy, iz);
                        for (int i = 0; i < block.collisionBounds.Length; i++)
                        {
                            Bounds bounds = block.collisionBounds[i];

                            // Overlap per axis, with the entity's extents rounded out to whole
                            // cells after the bounds' offsets are applied; resolving one axis uses
                            // only the overlaps of the other two.
                            bool overlapX = (Mathf.CeilToInt(pos.x + width - bounds.offset1.x) > ix) && (Mathf.FloorToInt(pos.x - bounds.offset2.x) < ix + 1);
                            bool overlapY = (Mathf.CeilToInt(pos.y + height - bounds.offset1.y) > iy) && (Mathf.FloorToInt(pos.y - bounds.offset2.y) < iy + 1);
                            bool overlapZ = (Mathf.CeilToInt(pos.z + width - bounds.offset1.z) > iz) && (Mathf.FloorToInt(pos.z - bounds.offset2.z) < iz + 1);

                            if (axis == 0)
                            {
                                // The block's low x face is at ix + offset1.x and its high face at
                                // ix + 1 + offset2.x; endX + offset1.x is the pos.x at which the
                                // entity's +x side touches the low face.
                                float endX = ix - width;

                                if (overlapY)
                                {
                                    if (overlapZ)
                                    {
                                        if (vel.x < 0) //moving west (towards -x)
                                        {
                                            // A hit needs the entity to start beyond the face and
                                            // the target to reach or cross it: with ix 5 and
                                            // offset2.x 0, moving from 6.1 to 5.9 stops at 6 with
                                            // vel.x zeroed.
                                            if (pos.x - bounds.offset2.x >= ix + 1) //positive side
                                            {
                                                if (newPos.x - bounds.offset2.x <= ix + 1) //step through?
                                                {
                                                    vel.x = 0;
                                                    // newPos is rebuilt from the zeroed velocity before
                                                    // the face value is written, so later bounds test
                                                    // against the clamped target.
                                                    newPos = pos + vel * delta;
                                                    newPos.x = (ix + 1) + bounds.offset2.x;
                                                    // Recorded with the block's row iy so the step-up
                                                    // after landing can find the ledge height.
                                                    collidedBlocks.Add(block);
                                                    collidedY.Add(iy);
                                                    continue; //next bounds
                                                }
                                            }
                                        }
                                        if (vel.x > 0) //moving east (towards +x)
                                        {
                                            if (pos.x - bounds.offset1.x <= endX) //negative side
                                            {
                                                if (newPos.x - bounds.offset1.x >= endX) //step through?
                                                {
                                                    vel.x = 0;
                                                    newPos = pos + vel * delta;
                                                    newPos.x = endX + bounds.offset1.x;
                                                    collidedBlocks.Add(block);
                                                    collidedY.Add(iy);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (axis == 1)
                            {
                                float endY = iy - height;
                                if (overlapX)
                                {
                                    if (overlapZ)
                                    {
                                        if (vel.y < 0) //falling (towards -y)
                                        {
                                            if (pos.y - bounds.offset2.y >= iy + 1) //positive side
                                            {
                                                if (newPos.y - bounds.offset2.y <= iy + 1) //step through?
                                                {
                                                    vel.y = 0;
                                                    newPos = pos + vel * delta;
                                                    // Snaps onto the top face at iy + 1 + offset2.y.
                                                    newPos.y = (iy + 1) + bounds.offset2.y;
                                                    onGround = true;
                                                    continue; //next bounds
                                                }
                                            }
                                        }
                                        if (vel.y > 0) //jumping (towards +y)
                                        {
                                            if (pos.y - bounds.offset1.y <= endY) //negative side
                                            {
                                                if (newPos.y - bounds.offset1.y >= endY) //step through?
                                                {
                                                    // A ceiling hit only stops upward motion; it does
                                                    // not set onGround.
                                                    vel.y = 0;
                                                    newPos = pos + vel * delta;
                                                    newPos.y = endY + bounds.offset1.y;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (axis == 2)
                            {
                                float endZ = iz - width;

                                if (overlapX)
                                {
                                    if (overlapY)
                                    {
                                        if (vel.z < 0) //moving north (towards -z)
                                        {
                                            if (pos.z - bounds.offset2.z >= iz + 1) //positive side
                                            {
                                                if (newPos.z - bounds.offset2.z <= iz + 1) //step through?
                                                {
                                                    vel.z = 0;
                                                    newPos = pos + vel * delta;
                                                    newPos.z = (iz + 1) + bounds.offset2.z;
                                                    // Z-axis hits go into the separate Z lists for
                                                    // their own step-up check.
                                                    collidedBlocksZ.Add(block);
                                                    collidedYZ.Add(iy);
                                                    continue; //next bounds
                                                }
                                            }
                                        }
                                        if (vel.z > 0) //moving south (towards +z)
                                        {
                                            if (pos.z - bounds.offset1.z <= endZ) //negative side
                                            {
                                                if (newPos.z - bounds.offset1.z >= endZ) //step through?
                                                {
                                                    vel.z = 0;
                                                    newPos = pos + vel * delta;
                                                    newPos.z = endZ + bounds.offset1.z;
                                                    collidedBlocksZ.Add(block);
                                                    collidedYZ.Add(iy);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Only this axis's coordinate is committed; the others wait for their own pass.
            if (axis == 0)
            {
                this.pos.x = newPos.x;
            }
            else if (axis == 1)
            {
                this.pos.y = newPos.y;
            }
            else if (axis == 2)
            {
                this.pos.z = newPos.z;
            }
        }

        // Step-up runs only on a step that also landed, so a sideways hit in mid-air never lifts
        // the entity.
        if (onGround)
        {
            if (collidedBlocks.Count > 0)
            {
                // Starts from the first hit block's first bounds top, then raises it by the tops
                // of every hit block's bounds.
                float maxY = 999;
                //find the highest block
                for (int i = 0; i < collidedBlocks.Count; i++)
                {
                    Block block = collidedBlocks[i];
                    float blockY = collidedY[i];
                    if (i == 0)
                    {
                        maxY = blockY + block.collisionBounds[0].end.y;
                    }
                    for (int j = 0; j < block.collisionBounds.Length; j++)
                    {
                        Bounds bounds = block.collisionBounds[j];
                        if (blockY + bounds.end.y > maxY)
                        {
                            maxY = blockY + bounds.end.y;
                        }
                    }
                }

                //see if entity collides, if not, step up by the max height
                Vector3 posCopy = oldMaxStepPosition;
                // The candidate keeps the blocked x motion from the unclamped target, the already
                // resolved z, and the ledge top as y.
                posCopy.z = pos.z;
                posCopy.y = maxY;
                // Climbs only when the rise from where the step began is above 0 and at most
                // maxStep: a row-10 block whose bounds top (end.y) is 0.5 gives maxY 10.5, a rise
                // of 0.5 from y 10 that passes; a top at 11 rises 1 and is refused.
                float stepHeight = posCopy.y - oldPos.y;
                if (stepHeight > 0.0f && stepHeight <= maxStep)
                {
                    bool collides = false;
                    // The candidate box is tested against every block within three cells; any
                    // overlap cancels the step.
                    for (int ix = Mathf.FloorToInt(posCopy.x - 3.0f); ix <= Mathf.FloorToInt(posCopy.x + 3.0f) && !collides; ix++)
                    {
                        for (int iy = Mathf.FloorToInt(posCopy.y - 3.0f); iy <= Mathf.FloorToInt(posCopy.y + 3.0f) && !collides; iy++)
                        {
                            for (int iz = Mathf.FloorToInt(posCopy.z - 3.0f); iz <= Mathf.FloorToInt(posCopy.z + 3.0f) && !collides; iz++)
                            {
                                if (AABB(
                                    posCopy.x,
                                    posCopy.y,
                                    posCopy.z,
                                    width,
                                    height,
                                    width,
                                    ix,
                                    iy,
                                    iz
                                    ))
                                {
                                    collides = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!collides)
                    {
                        // pos is replaced whole, including y; vel is left as it was.
                        pos = posCopy;
                    }

                }
            }
            // Same step-up for z hits; here the blocked z comes from the unclamped target and x
            // from the resolved position.
            if (collidedBlocksZ.Count > 0)
            {
                float maxY = 999;
                //find the highest block
                for (int i = 0; i < collidedBlocksZ.Count; i++)
                {
                    Block block = collidedBlocksZ[i];
                    float blockY = collidedYZ[i];
                    if (i == 0)
                    {
                        maxY = blockY + block.collisionBounds[0].end.y;
                    }
                    for (int j = 0; j < block.collisionBounds.Length; j++)
                    {
                        Bounds bounds = block.collisionBounds[j];
                        if (blockY + bounds.end.y > maxY)
                        {
                            maxY = blockY + bounds.end.y;
                        }
                    }
                }

                //see if entity collides, if not, step up by the max height
                Vector3 posCopy = oldMaxStepPosition;
                posCopy.x = pos.x;
                posCopy.y = maxY;
                float stepHeight = posCopy.y - oldPos.y;
                if (stepHeight > 0.0f && stepHeight <= maxStep)
                {
                    bool collides = false;
                    for (int ix = Mathf.FloorToInt(posCopy.x - 3.0f); ix <= Mathf.FloorToInt(posCopy.x + 3.0f) && !collides; ix++)
                    {
                        for (int iy = Mathf.FloorToInt(posCopy.y - 3.0f); iy <= Mathf.FloorToInt(posCopy.y + 3.0f) && !collides; iy++)
                        {
                            for (int iz = Mathf.FloorToInt(posCopy.z - 3.0f); iz <= Mathf.FloorToInt(posCopy.z + 3.0f) && !collides; iz++)
                            {
                                if (AABB(
                                    posCopy.x,
                                    posCopy.y,
                                    posCopy.z,
                                    width,
                                    height,
                                    width,
                                    ix,
                                    iy,
                                    iz
                                    ))
                                {
                                    collides = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!collides)
                    {
                        pos = posCopy;
                    }

                }
            }
        }






        //Keep within the world edges
        float minPosX = 32.1f;
        float minPosZ = 32.1f;
        // The box is kept 32.1 from each low edge and, counting its width, the same distance from
        // the far edge: a world 128 wide gives maxPosX = 128 - 32.1 - 0.8 = 95.1.
        float maxPosX = World.chunks.GetLength(0) * Chunk.chunkWidth - minPosX - width;
        float maxPosZ = World.chunks.GetLength(1) * Chunk.chunkWidth - minPosZ - width;

        // Clamping also zeroes the velocity on that axis so the entity stops pushing outward.
        if (pos.x < minPosX)
        {
            pos.x = minPosX;
            vel.x = 0;
        }
        if (pos.z < minPosZ)
        {
            pos.z = minPosZ;
            vel.z = 0;
        }
        if (pos.x > maxPosX)
        {
            pos.x = maxPosX;
            vel.x = 0;
        }
        if (pos.z > maxPosZ)
        {
            pos.z = maxPosZ;
            vel.z = 0;
        }
        // Falling below -10 puts the entity back just above chunk height; x, z and velocity are
        // unchanged.
        if (pos.y < -10)
        {
            pos.y = Chunk.chunkHeight + 1;
        }
    }

    /// <summary>
    /// True if the box at (x, y, z) with the given sizes overlaps any of the block's collision
    /// bounds at that cell, using the same rounded test as UpdatePosition; a block with no bounds
    /// never collides.
    /// </summary>
    public static bool AABB(float x, float y, float z, float xsize, float ysize, float zsize, int blockx, int blocky, int blockz, Block block)
    {
        for (int i = 0; i < block.collisionBounds.Length; i++)
        {
            Bounds bounds = block.collisionBounds[i];

            bool a = (Mathf.CeilToInt(x + xsize - bounds.offset1.x) > blockx) && (Mathf.FloorToInt(x - bounds.offset2.x) < blockx + 1);
            bool b = (Mathf.CeilToInt(y + ysize - bounds.offset1.y) > blocky) && (Mathf.FloorToInt(y - bounds.offset2.y) < blocky + 1);
            bool c = (Mathf.CeilToInt(z + zsize - bounds.offset1.z) > blockz) && (Mathf.FloorToInt(z - bounds.offset2.z) < blockz + 1);
            if (a)
            {
                if (b)
                {
                    if (c)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks the block up in World first.
    /// </summary>
    static bool AABB(float x, float y, float z, float xsize, float ysize, float zsize, int blockx, int blocky, int blockz)
    {
        Block block = World.GetBlock(blockx, blocky, blockz);
        return AABB(x, y, z, xsize, ysize, zsize, blockx, blocky, blockz, block);
    }

    /// <summary>
    /// Tests the entity's current box against the block at one cell.
    /// </summary>
    public bool EntityInsideBlock(int x, int y, int z)
    {
        return AABB(pos.x, pos.y, pos.z, width, height, width, x, y, z);
    }

    /// <summary>
    /// Skips flagged entities; Count is read on each pass, so entities created during the loop are
    /// updated in the same call.
    /// </summary>
    public static void CustomUpdateAllEntities(float delta)
    {
        for (int i = 0; i < World.entities.Count; i++)
        {
            if (!World.entities[i].shouldBeRemoved)
            {
                World.entities[i].CustomUpdate(delta);
            }
        }
    }

    /// <summary>
    /// Per-frame pass; it ends with the batch removal, the only place flagged entities leave
    /// World.entities.
    /// </summary>
    public static void UpdateEveryFrameAllEntities(float delta)
    {
        for (int i = 0; i < World.entities.Count; i++)
        {
            if (!World.entities[i].shouldBeRemoved)
            {
                World.entities[i].UpdateEveryFrame(delta);
            }
        }

        DoAllEntityRemovals();
    }

    public static void DoAllEntityRemovals()
    {
        // Flagged entities are collected first and then removed, so the list is not modified while
        // FindAll scans it.
        List<Entity> removed = World.entities.FindAll(entity => entity.shouldBeRemoved);

        for (int i = 0; i < removed.Count; i++)
        {
            World.entities.Remove(removed[i]);
        }

    }

}
