/*
 * Turns one 8×8×8 section of a chunk's block grid into a Unity mesh of exposed block faces, each
 * shaded by ambient occlusion. BuildFaces walks every cell and looks up its block by ID. It tests
 * the six neighbours to decide which faces are exposed. For each exposed face it appends four
 * vertices with UVs and occlusion colours, plus six triangle indices. All instances share one set
 * of static scratch buffers and static cursor and coordinate fields, so one BuildFaces pass must
 * finish before another starts, and DrawCross only works while such a pass has set those fields.
 * At the end the filled part of each buffer is copied into a fresh Mesh that replaces the previous
 * one.
 */
using System;
using UnityEngine;

/// <summary>
/// A tool for breaking up a chunk into more managable pieces.<br />
/// Minichunks are 8^3 blocks in size, and this allows a mesh of up to 3072 verticies.<br/>
/// This would also allow for more complex shaders and textures.<br/>
/// Blocks with 12 verticies would allow for 512 blocks to be processed with the current
/// size of each minichunk.<br />
/// Perfect for bigger blocks since normal blocks only take up 24 verticies.
/// </summary>
public class MiniChunk
{
    #region Temporary Indicies

    /// <summary>
    /// Write cursor into trigs; each quad advances it by 6, and after a build it equals the number
    /// of indices copied into the mesh.
    /// </summary>
    public static int indexTrigs;
    /// <summary>
    /// Write cursor into verts, colors and uv, which are filled in step so one index addresses all
    /// three; it is reset to zero at the start of every BuildFaces.
    /// </summary>
    public static int indexVerts;
    /// <summary>
    /// Position of the current cell inside this minichunk, 0 to 7 on each axis; BuildFaces uses
    /// these statics directly as its loop counters, which is how DrawCross knows the current cell.
    /// </summary>
    public static int ix, iy, iz;
    /// <summary>
    /// World coordinates of the current cell (the minichunk's world origin plus ix, iy, iz), used
    /// for neighbour lookups through World when a cell touches a chunk border.
    /// </summary>
    public static int wx, wy, wz;
    /// <summary>
    /// Chunk-local coordinates of the current cell (minichunk index times 8 plus ix, iy, iz), used
    /// to index chunk.blocks.
    /// </summary>
    public static int cx, cy, cz;
    public static Chunk currentChunk;

    #endregion

    /// <summary>
    /// Owning chunk whose blocks array and GetBlock are read during BuildFaces.
    /// </summary>
    public Chunk chunk;
    public int worldX, worldY, worldZ; //Locates the minichunk by index in relation to the worldspace
    public int miniX, miniY, miniZ; //Locates the minichunk by index in relation to the chunkspace
    /// <summary>
    /// Most recently built mesh, in minichunk-local space because vertices are placed with ix, iy,
    /// iz rather than world coordinates; null until the first BuildFaces.
    /// </summary>
    public Mesh mesh;
    /// <summary>
    /// Scratch vertex buffer shared by every MiniChunk, 16*16*16*6 = 24576 entries; an 8^3
    /// minichunk of full cubes with all six faces exposed needs at most 512 * 24 = 12288.
    /// </summary>
    private static Vector3[] verts = new Vector3[16*16*16*6];
    /// <summary>
    /// Each quad has 4 vertices and 6 indices, so this holds 1.5 indices per vertex: 24576 / 12 *
    /// 18 = 36864. It reads verts.Length, which works because static initializers run in textual
    /// order and verts is declared above.
    /// </summary>
    private static int[] trigs = new int[verts.Length/12*18];
    /// <summary>
    /// Per-vertex colour carrying the occlusion shade, indexed in step with verts and sized from
    /// verts.Length.
    /// </summary>
    private static Color32[] colors = new Color32[verts.Length];
    /// <summary>
    /// Per-vertex texture coordinates, indexed in step with verts.
    /// </summary>
    private static Vector2[] uv = new Vector2[verts.Length];

    /// <summary>
    /// Face flags for the current cell, overwritten for every visible non-special cell before any
    /// quad is emitted.
    /// </summary>
    private static bool drawTop;
    private static bool drawBottom;
    private static bool drawLeft;
    private static bool drawRight;
    private static bool drawBack;
    private static bool drawFront;

    /// <summary>
    /// Only records where the minichunk sits in the world and in its chunk; no geometry exists
    /// until BuildFaces is called.
    /// </summary>
    public MiniChunk(int worldX, int worldY, int worldZ, int miniX, int miniY, int miniZ, Chunk chunk)
    {
        this.worldX = worldX;
        this.worldY = worldY;
        this.worldZ = worldZ;
        this.miniX = miniX;
        this.miniY = miniY;
        this.miniZ = miniZ;
        this.chunk = chunk;
    }

    /// <summary>
    /// Edge length of a minichunk in blocks; BuildFaces multiplies the mini indices by it to get
    /// chunk-local start coordinates.
    /// </summary>
    public static readonly int miniChunkSize = 8;
    /// <summary>
    /// Minichunks along each horizontal axis of a chunk; integer division, so it counts whole
    /// minichunks only.
    /// </summary>
    public static readonly int miniHorzmax = Chunk.chunkWidth / miniChunkSize;
    /// <summary>
    /// Minichunks stacked vertically in a chunk, also by integer division.
    /// </summary>
    public static readonly int miniVertmax = Chunk.chunkHeight / miniChunkSize;
    /// <summary>
    /// Minichunk columns in one chunk; the horizontal count is squared because chunkWidth serves
    /// for both X and Z.
    /// </summary>
    public static readonly int miniChunkColumnsPerChunk = miniHorzmax * miniHorzmax; 


    /// <summary>
    /// Builds the vertecies, triangles, colors, and uv map for the specified minichunk.
    /// </summary>
    /// <returns>False if the minichunk is empty, True otherwise.</returns>
    public bool BuildFaces()
    {
        // Both cursors restart at zero, so every build overwrites the shared buffers from the
        // front; stale entries past the new counts are never copied.
        indexTrigs = 0;
        indexVerts = 0;

        // Chunk-local origin of this minichunk; for example miniX = 1 gives ixstart = 8, so ix = 3
        // maps to cx = 11.
        int ixstart = miniX * miniChunkSize;
        int iystart = miniY * miniChunkSize;
        int izstart = miniZ * miniChunkSize;

        // Loops run x, then z, then y innermost, so vertices are appended in that order.
        for (ix = 0; ix < miniChunkSize; ix++)
        {
            wx = worldX + ix;
            cx = ixstart + ix;
            // A cell is on the edge when it lies on the first or last layer of the chunk along
            // this axis, where reading chunk.blocks at cx ± 1 would go outside the array.
            var edgeX = (cx == 0 || cx == Chunk.chunkWidth - 1);

            for (iz = 0; iz < miniChunkSize; iz++)
            {
                wz = worldZ + iz;
                cz = izstart + iz;
                // Z is bounded by chunkWidth, the same as X.
                var edgeZ = (cz == 0 || cz == Chunk.chunkWidth - 1);

                for (iy = 0; iy < miniChunkSize; iy++)
                {
                    wy = worldY + iy;
                    cy = iystart + iy;
                    var edgeY = (cy == 0 || cy == Chunk.chunkHeight - 1);

                    // One flag covers all three axes: a cell on any chunk border fetches all four
                    // horizontal neighbours and all occlusion samples through World in world
                    // coordinates, even along axes where it is not at the border.
                    bool chunkEdge = (edgeX || edgeY || edgeZ);

                    // chunk.blocks holds block IDs; Block.fromID maps an ID to its shared Block
                    // definition.
                    Block block = Block.fromID[chunk.blocks[cx, cy, cz]];

                    // Invisible cells emit nothing, but they still count as neighbours when other
                    // cells test transparency and opacity.
                    if (!block.visible)
                        continue;

                    // Special blocks hand off to their own drawing before any neighbour lookup, so
                    // this method applies no culling or occlusion to them.
                    if (block.drawMethod == DrawMethod.Special)
                    {
                        block.SpecialDraw();
                        continue;
                    }

                    // Vertical neighbours always go through chunk.GetBlock with chunk-local
                    // coordinates, even on a chunk edge, unlike the four horizontal ones.
                    Block blockBot = chunk.GetBlock(cx, cy - 1, cz);
                    Block blockTop = chunk.GetBlock(cx, cy + 1, cz);
                    // The names and the faces they feed are crossed: blockLeft at x - 1 decides
                    // drawRight and blockRight at x + 1 decides drawLeft; likewise blockFront at z
                    // + 1 decides drawBack and blockBack at z - 1 decides drawFront.
                    Block blockLeft = (chunkEdge) ? World.GetBlock(wx - 1, wy, wz) : Block.fromID[chunk.blocks[cx - 1, cy, cz]];
                    Block blockRight = (chunkEdge) ? World.GetBlock(wx + 1, wy, wz) : Block.fromID[chunk.blocks[cx + 1, cy, cz]];
                    Block blockBack = (chunkEdge) ? World.GetBlock(wx, wy, wz - 1) : Block.fromID[chunk.blocks[cx, cy, cz - 1]];
                    Block blockFront = (chunkEdge) ? World.GetBlock(wx, wy, wz + 1) : Block.fromID[chunk.blocks[cx, cy, cz + 1]];

                    // A Flattened block always shows its top, and shows a side only where that
                    // neighbour's height is below its own, so a neighbour of equal or greater
                    // height hides that side.
                    if (block.drawMethod == DrawMethod.Flattened)
                    {
                        drawTop = true;
                        drawLeft = (blockRight.height < block.height);
                        drawRight = (blockLeft.height < block.height);
                        drawBack = (blockFront.height < block.height);
                        drawFront = (blockBack.height < block.height);
                    }
                    else
                    {
                        // Other draw methods show a face only when the neighbour across it is
                        // transparent; a cube surrounded by opaque blocks emits nothing.
                        drawTop = blockTop.transparent;
                        drawLeft = blockRight.transparent;
                        drawRight = blockLeft.transparent;
                        drawBack = blockFront.transparent;
                        drawFront = blockBack.transparent;
                    }

                    // The bottom is culled by transparency for every draw method, Flattened
                    // included.
                    drawBottom = blockBot.transparent;

                    // Corner positions are only computed when at least one face survives culling.
                    if (drawTop || drawBottom || drawLeft || drawRight || drawBack || drawFront)
                    {
                        Vector3 v000;
                        Vector3 v001;
                        Vector3 v010;
                        Vector3 v011;
                        Vector3 v100;
                        Vector3 v101;
                        Vector3 v110;
                        Vector3 v111;

                        // Corners are named vXYZ, each digit 0 or 1 being the offset on that axis
                        // from the cell's minimum corner.
                        if (block.drawMethod == DrawMethod.Normal)
                        {
                            v000 = new Vector3(ix + 0, iy + 0, iz + 0);
                            v001 = new Vector3(ix + 0, iy + 0, iz + 1);
                            v010 = new Vector3(ix + 0, iy + 1, iz + 0);
                            v011 = new Vector3(ix + 0, iy + 1, iz + 1);
                            v100 = new Vector3(ix + 1, iy + 0, iz + 0);
                            v101 = new Vector3(ix + 1, iy + 0, iz + 1);
                            v110 = new Vector3(ix + 1, iy + 1, iz + 0);
                            v111 = new Vector3(ix + 1, iy + 1, iz + 1);
                        }
                        else
                        {
                            // Every draw method other than Normal, Flattened included, raises its
                            // upper corners by heightDecimal instead of 1, which shortens the side
                            // faces and lowers the top.
                            v000 = new Vector3(ix + 0, iy + 0, iz + 0);
                            v001 = new Vector3(ix + 0, iy + 0, iz + 1);
                            v010 = new Vector3(ix + 0, iy + block.heightDecimal, iz + 0);
                            v011 = new Vector3(ix + 0, iy + block.heightDecimal, iz + 1);
                            v100 = new Vector3(ix + 1, iy + 0, iz + 0);
                            v101 = new Vector3(ix + 1, iy + 0, iz + 1);
                            v110 = new Vector3(ix + 1, iy + block.heightDecimal, iz + 0);
                            v111 = new Vector3(ix + 1, iy + block.heightDecimal, iz + 1);
                        }

                        //Top
                        if (drawTop)
                        {
                            // Top quad order is (x0,z0), (x1,z0), (x0,z1), (x1,z1); the UVs, a0 to
                            // a3 and the triangle indices below all depend on this order.
                            verts[indexVerts++] = v010;
                            verts[indexVerts++] = v110;
                            verts[indexVerts++] = v011;
                            verts[indexVerts++] = v111;

                            // The four writes above moved the cursor on, so this quad sits at
                            // indexVerts - 4 to - 1; PosX goes to the +X corners and PosY to the
                            // +Z corners.
                            uv[indexVerts - 4] = block.textureTopPos;
                            uv[indexVerts - 3] = block.textureTopPosX;
                            uv[indexVerts - 2] = block.textureTopPosY;
                            uv[indexVerts - 1] = block.textureTopPosXY;

                            // Each aN is the occlusion level, 0 to 2, at corner N, taken from the
                            // two blocks beside that corner and the one diagonal to it in the
                            // layer the face looks into.
                            int a0, a1, a2, a3;

                            if (block.drawMethod != DrawMethod.Flattened)
                            {
                                // On a chunk edge the same three samples are taken with World.AO
                                // in world coordinates instead of chunk.GetBlock, so corners that
                                // fall in a neighbouring chunk are still read.
                                a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy + 1, cz), chunk.GetBlock(cx, cy + 1, cz - 1), chunk.GetBlock(cx - 1, cy + 1, cz - 1)) : AO2(World.AO(wx - 1, wy + 1, wz), World.AO(wx, wy + 1, wz - 1), World.AO(wx - 1, wy + 1, wz - 1));
                                a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy + 1, cz), chunk.GetBlock(cx, cy + 1, cz - 1), chunk.GetBlock(cx + 1, cy + 1, cz - 1)) : AO2(World.AO(wx + 1, wy + 1, wz), World.AO(wx, wy + 1, wz - 1), World.AO(wx + 1, wy + 1, wz - 1));
                                a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy + 1, cz), chunk.GetBlock(cx, cy + 1, cz + 1), chunk.GetBlock(cx - 1, cy + 1, cz + 1)) : AO2(World.AO(wx - 1, wy + 1, wz), World.AO(wx, wy + 1, wz + 1), World.AO(wx - 1, wy + 1, wz + 1));
                                a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy + 1, cz), chunk.GetBlock(cx, cy + 1, cz + 1), chunk.GetBlock(cx + 1, cy + 1, cz + 1)) : AO2(World.AO(wx + 1, wy + 1, wz), World.AO(wx, wy + 1, wz + 1), World.AO(wx + 1, wy + 1, wz + 1));
                            }
                            else
                            {
                                // A Flattened top lies inside its own cell, so its samples come
                                // from the block's own layer cy rather than cy + 1.
                                a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy, cz), chunk.GetBlock(cx, cy, cz - 1), chunk.GetBlock(cx - 1, cy, cz - 1)) : AO2(World.AO(wx - 1, wy, wz), World.AO(wx, wy, wz - 1), World.AO(wx - 1, wy, wz - 1));
                                a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy, cz), chunk.GetBlock(cx, cy, cz - 1), chunk.GetBlock(cx + 1, cy, cz - 1)) : AO2(World.AO(wx + 1, wy, wz), World.AO(wx, wy, wz - 1), World.AO(wx + 1, wy, wz - 1));
                                a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy, cz), chunk.GetBlock(cx, cy, cz + 1), chunk.GetBlock(cx - 1, cy, cz + 1)) : AO2(World.AO(wx - 1, wy, wz), World.AO(wx, wy, wz + 1), World.AO(wx - 1, wy, wz + 1));
                                a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy, cz), chunk.GetBlock(cx, cy, cz + 1), chunk.GetBlock(cx + 1, cy, cz + 1)) : AO2(World.AO(wx + 1, wy, wz), World.AO(wx, wy, wz + 1), World.AO(wx + 1, wy, wz + 1));
                            }

                            // Row 2 of sideColors holds the top face's colours and the occlusion
                            // level picks the column; the colours are interpolated across the
                            // quad.
                            colors[indexVerts - 4] = Block.sideColors[2, a0];
                            colors[indexVerts - 3] = Block.sideColors[2, a1];
                            colors[indexVerts - 2] = Block.sideColors[2, a2];
                            colors[indexVerts - 1] = Block.sideColors[2, a3];
                            // The quad is split along the diagonal whose two corners have the
                            // lower occlusion sum, with ties going to 0–3; for example a0 = 2, a3
                            // = 1, a1 = a2 = 0 gives 3 > 0, so the split runs from vertex 1 to
                            // vertex 2.
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 3;
                                trigs[indexTrigs + 1] = indexVerts - 4;
                                trigs[indexTrigs + 2] = indexVerts - 2;
                                trigs[indexTrigs + 3] = indexVerts - 3;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 4;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 3;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            // Every quad adds exactly 6 indices, keeping the 1.5-per-vertex ratio
                            // the trigs buffer is sized for.
                            indexTrigs += 6;
                        }

                        //Bottom
                        if (drawBottom)
                        {
                            // The bottom quad uses the same (x, z) corner order as the top, at the
                            // cell's floor, and its triangles are wound in reverse so it faces the
                            // other way.
                            verts[indexVerts++] = v000;
                            verts[indexVerts++] = v100;
                            verts[indexVerts++] = v001;
                            verts[indexVerts++] = v101;

                            uv[indexVerts - 4] = block.textureBotPos;
                            uv[indexVerts - 3] = block.textureBotPosX;
                            uv[indexVerts - 2] = block.textureBotPosY;
                            uv[indexVerts - 1] = block.textureBotPosXY;

                            // Bottom occlusion samples the layer below, cy - 1, for every draw
                            // method.
                            int a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy - 1, cz), chunk.GetBlock(cx, cy - 1, cz - 1), chunk.GetBlock(cx - 1, cy - 1, cz - 1)) : AO2(World.AO(wx - 1, wy - 1, wz), World.AO(wx, wy - 1, wz - 1), World.AO(wx - 1, wy - 1, wz - 1));
                            int a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy - 1, cz), chunk.GetBlock(cx, cy - 1, cz - 1), chunk.GetBlock(cx + 1, cy - 1, cz - 1)) : AO2(World.AO(wx + 1, wy - 1, wz), World.AO(wx, wy - 1, wz - 1), World.AO(wx + 1, wy - 1, wz - 1));
                            int a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy - 1, cz), chunk.GetBlock(cx, cy - 1, cz + 1), chunk.GetBlock(cx - 1, cy - 1, cz + 1)) : AO2(World.AO(wx - 1, wy - 1, wz), World.AO(wx, wy - 1, wz + 1), World.AO(wx - 1, wy - 1, wz + 1));
                            int a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy - 1, cz), chunk.GetBlock(cx, cy - 1, cz + 1), chunk.GetBlock(cx + 1, cy - 1, cz + 1)) : AO2(World.AO(wx + 1, wy - 1, wz), World.AO(wx, wy - 1, wz + 1), World.AO(wx + 1, wy - 1, wz + 1));

                            // Row 3 of sideColors is used for the bottom face.
                            colors[indexVerts - 4] = Block.sideColors[3, a0];
                            colors[indexVerts - 3] = Block.sideColors[3, a1];
                            colors[indexVerts - 2] = Block.sideColors[3, a2];
                            colors[indexVerts - 1] = Block.sideColors[3, a3];
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 3;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 2;
                                trigs[indexTrigs + 3] = indexVerts - 3;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 4;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 4;
                                trigs[indexTrigs + 1] = indexVerts - 3;
                                trigs[indexTrigs + 2] = indexVerts - 1;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 1;
                                trigs[indexTrigs + 5] = indexVerts - 2;
                            }
                            indexTrigs += 6;
                        }

                        //Right
                        if (drawRight)
                        {
                            // The face called Right lies on the -X side of the cell (every corner
                            // has x = ix) and is exposed by blockLeft at x - 1; corner order is
                            // (y0,z0), (y1,z0), (y0,z1), (y1,z1).
                            verts[indexVerts++] = v000;
                            verts[indexVerts++] = v010;
                            verts[indexVerts++] = v001;
                            verts[indexVerts++] = v011;

                            // On every side face PosY goes to the upper corners, so the texture's
                            // vertical axis follows world up.
                            uv[indexVerts - 4] = block.texturePos;
                            uv[indexVerts - 3] = block.texturePosY;
                            uv[indexVerts - 2] = block.texturePosX;
                            uv[indexVerts - 1] = block.texturePosXY;

                            // Samples come from the x - 1 column, pairing each corner's vertical
                            // and Z neighbours with the block diagonal between them.
                            int a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy - 1, cz), chunk.GetBlock(cx - 1, cy, cz - 1), chunk.GetBlock(cx - 1, cy - 1, cz - 1)) : AO2(World.AO(wx - 1, wy - 1, wz), World.AO(wx - 1, wy, wz - 1), World.AO(wx - 1, wy - 1, wz - 1));
                            int a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy + 1, cz), chunk.GetBlock(cx - 1, cy, cz - 1), chunk.GetBlock(cx - 1, cy + 1, cz - 1)) : AO2(World.AO(wx - 1, wy + 1, wz), World.AO(wx - 1, wy, wz - 1), World.AO(wx - 1, wy + 1, wz - 1));
                            int a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy - 1, cz), chunk.GetBlock(cx - 1, cy, cz + 1), chunk.GetBlock(cx - 1, cy - 1, cz + 1)) : AO2(World.AO(wx - 1, wy - 1, wz), World.AO(wx - 1, wy, wz + 1), World.AO(wx - 1, wy - 1, wz + 1));
                            int a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy + 1, cz), chunk.GetBlock(cx - 1, cy, cz + 1), chunk.GetBlock(cx - 1, cy + 1, cz + 1)) : AO2(World.AO(wx - 1, wy + 1, wz), World.AO(wx - 1, wy, wz + 1), World.AO(wx - 1, wy + 1, wz + 1));

                            // Row 0 of sideColors is used for this -X face.
                            colors[indexVerts - 4] = Block.sideColors[0, a0];
                            colors[indexVerts - 3] = Block.sideColors[0, a1];
                            colors[indexVerts - 2] = Block.sideColors[0, a2];
                            colors[indexVerts - 1] = Block.sideColors[0, a3];
                            // Same diagonal choice as the top, written in this face's winding.
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 2;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 3;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 3;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 1;
                                trigs[indexTrigs + 1] = indexVerts - 3;
                                trigs[indexTrigs + 2] = indexVerts - 4;
                                trigs[indexTrigs + 3] = indexVerts - 2;
                                trigs[indexTrigs + 4] = indexVerts - 1;
                                trigs[indexTrigs + 5] = indexVerts - 4;
                            }
                            indexTrigs += 6;
                        }

                        //Left
                        if (drawLeft)
                        {
                            // The face called Left lies on the +X side (every corner has x = ix +
                            // 1) and is exposed by blockRight at x + 1; it samples the x + 1
                            // column and takes colours from row 1.
                            verts[indexVerts++] = v100;
                            verts[indexVerts++] = v110;
                            verts[indexVerts++] = v101;
                            verts[indexVerts++] = v111;

                            uv[indexVerts - 4] = block.texturePos;
                            uv[indexVerts - 3] = block.texturePosY;
                            uv[indexVerts - 2] = block.texturePosX;
                            uv[indexVerts - 1] = block.texturePosXY;

                            int a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy - 1, cz), chunk.GetBlock(cx + 1, cy, cz - 1), chunk.GetBlock(cx + 1, cy - 1, cz - 1)) : AO2(World.AO(wx + 1, wy - 1, wz), World.AO(wx + 1, wy, wz - 1), World.AO(wx + 1, wy - 1, wz - 1));
                            int a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy + 1, cz), chunk.GetBlock(cx + 1, cy, cz - 1), chunk.GetBlock(cx + 1, cy + 1, cz - 1)) : AO2(World.AO(wx + 1, wy + 1, wz), World.AO(wx + 1, wy, wz - 1), World.AO(wx + 1, wy + 1, wz - 1));
                            int a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy - 1, cz), chunk.GetBlock(cx + 1, cy, cz + 1), chunk.GetBlock(cx + 1, cy - 1, cz + 1)) : AO2(World.AO(wx + 1, wy - 1, wz), World.AO(wx + 1, wy, wz + 1), World.AO(wx + 1, wy - 1, wz + 1));
                            int a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy + 1, cz), chunk.GetBlock(cx + 1, cy, cz + 1), chunk.GetBlock(cx + 1, cy + 1, cz + 1)) : AO2(World.AO(wx + 1, wy + 1, wz), World.AO(wx + 1, wy, wz + 1), World.AO(wx + 1, wy + 1, wz + 1));

                            colors[indexVerts - 4] = Block.sideColors[1, a0];
                            colors[indexVerts - 3] = Block.sideColors[1, a1];
                            colors[indexVerts - 2] = Block.sideColors[1, a2];
                            colors[indexVerts - 1] = Block.sideColors[1, a3];
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 3;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 2;
                                trigs[indexTrigs + 3] = indexVerts - 3;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 4;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 4;
                                trigs[indexTrigs + 1] = indexVerts - 3;
                                trigs[indexTrigs + 2] = indexVerts - 1;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 1;
                                trigs[indexTrigs + 5] = indexVerts - 2;
                            }
                            indexTrigs += 6;
                        }

                        //Back
                        if (drawBack)
                        {
                            // The face called Back lies on the +Z side (corners at z = iz + 1) and
                            // is exposed by blockFront at z + 1; corner order is (x0,y0), (x0,y1),
                            // (x1,y0), (x1,y1), with occlusion from the z + 1 layer and colours
                            // from row 4.
                            verts[indexVerts++] = v001;
                            verts[indexVerts++] = v011;
                            verts[indexVerts++] = v101;
                            verts[indexVerts++] = v111;

                            uv[indexVerts - 4] = block.texturePos;
                            uv[indexVerts - 3] = block.texturePosY;
                            uv[indexVerts - 2] = block.texturePosX;
                            uv[indexVerts - 1] = block.texturePosXY;

                            int a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy, cz + 1), chunk.GetBlock(cx, cy - 1, cz + 1), chunk.GetBlock(cx - 1, cy - 1, cz + 1)) : AO2(World.AO(wx - 1, wy, wz + 1), World.AO(wx, wy - 1, wz + 1), World.AO(wx - 1, wy - 1, wz + 1));
                            int a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx - 1, cy, cz + 1), chunk.GetBlock(cx, cy + 1, cz + 1), chunk.GetBlock(cx - 1, cy + 1, cz + 1)) : AO2(World.AO(wx - 1, wy, wz + 1), World.AO(wx, wy + 1, wz + 1), World.AO(wx - 1, wy + 1, wz + 1));
                            int a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy, cz + 1), chunk.GetBlock(cx, cy - 1, cz + 1), chunk.GetBlock(cx + 1, cy - 1, cz + 1)) : AO2(World.AO(wx + 1, wy, wz + 1), World.AO(wx, wy - 1, wz + 1), World.AO(wx + 1, wy - 1, wz + 1));
                            int a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx + 1, cy, cz + 1), chunk.GetBlock(cx, cy + 1, cz + 1), chunk.GetBlock(cx + 1, cy + 1, cz + 1)) : AO2(World.AO(wx + 1, wy, wz + 1), World.AO(wx, wy + 1, wz + 1), World.AO(wx + 1, wy + 1, wz + 1));

                            colors[indexVerts - 4] = Block.sideColors[4, a0];
                            colors[indexVerts - 3] = Block.sideColors[4, a1];
                            colors[indexVerts - 2] = Block.sideColors[4, a2];
                            colors[indexVerts - 1] = Block.sideColors[4, a3];
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 3;
                                trigs[indexTrigs + 1] = indexVerts - 4;
                                trigs[indexTrigs + 2] = indexVerts - 2;
                                trigs[indexTrigs + 3] = indexVerts - 3;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 4;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 3;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            indexTrigs += 6;
                        }

                        //Front
                        if (drawFront)
                        {
                            // The face called Front lies on the -Z side (corners at z = iz) and is
                            // exposed by blockBack at z - 1; its order is (x0,y0), (x1,y0),
                            // (x0,y1), (x1,y1), so PosX and PosY trade places in the UVs compared
                            // with the other sides.
                            verts[indexVerts++] = v000;
                            verts[indexVerts++] = v100;
                            verts[indexVerts++] = v010;
                            verts[indexVerts++] = v110;

                            uv[indexVerts - 4] = block.texturePos;
                            uv[indexVerts - 3] = block.texturePosX;
                            uv[indexVerts - 2] = block.texturePosY;
                            uv[indexVerts - 1] = block.texturePosXY;

                            // Occlusion samples come from the z - 1 layer; colours use row 5.
                            int a0 = (!chunkEdge) ? AO2(chunk.GetBlock(cx, cy - 1, cz - 1), chunk.GetBlock(cx - 1, cy, cz - 1), chunk.GetBlock(cx - 1, cy - 1, cz - 1)) : AO2(World.AO(wx, wy - 1, wz - 1), World.AO(wx - 1, wy, wz - 1), World.AO(wx - 1, wy - 1, wz - 1));
                            int a1 = (!chunkEdge) ? AO2(chunk.GetBlock(cx, cy - 1, cz - 1), chunk.GetBlock(cx + 1, cy, cz - 1), chunk.GetBlock(cx + 1, cy - 1, cz - 1)) : AO2(World.AO(wx, wy - 1, wz - 1), World.AO(wx + 1, wy, wz - 1), World.AO(wx + 1, wy - 1, wz - 1));
                            int a2 = (!chunkEdge) ? AO2(chunk.GetBlock(cx, cy + 1, cz - 1), chunk.GetBlock(cx - 1, cy, cz - 1), chunk.GetBlock(cx - 1, cy + 1, cz - 1)) : AO2(World.AO(wx, wy + 1, wz - 1), World.AO(wx - 1, wy, wz - 1), World.AO(wx - 1, wy + 1, wz - 1));
                            int a3 = (!chunkEdge) ? AO2(chunk.GetBlock(cx, cy + 1, cz - 1), chunk.GetBlock(cx + 1, cy, cz - 1), chunk.GetBlock(cx + 1, cy + 1, cz - 1)) : AO2(World.AO(wx, wy + 1, wz - 1), World.AO(wx + 1, wy, wz - 1), World.AO(wx + 1, wy + 1, wz - 1));

                            colors[indexVerts - 4] = Block.sideColors[5, a0];
                            colors[indexVerts - 3] = Block.sideColors[5, a1];
                            colors[indexVerts - 2] = Block.sideColors[5, a2];
                            colors[indexVerts - 1] = Block.sideColors[5, a3];
                            if (a0 + a3 > a1 + a2)
                            {
                                trigs[indexTrigs + 0] = indexVerts - 3;
                                trigs[indexTrigs + 1] = indexVerts - 4;
                                trigs[indexTrigs + 2] = indexVerts - 2;
                                trigs[indexTrigs + 3] = indexVerts - 3;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            else
                            {
                                trigs[indexTrigs + 0] = indexVerts - 4;
                                trigs[indexTrigs + 1] = indexVerts - 1;
                                trigs[indexTrigs + 2] = indexVerts - 3;
                                trigs[indexTrigs + 3] = indexVerts - 4;
                                trigs[indexTrigs + 4] = indexVerts - 2;
                                trigs[indexTrigs + 5] = indexVerts - 1;
                            }
                            indexTrigs += 6;
                        }
                    }
                }
            }
        }

        // A new Mesh is created on every build, the previous one destroyed. Only the used prefix of
        // each scratch buffer is copied, so the mesh owns its arrays and the next build cannot
        // change them.
        if (mesh != null)
        {
            // A Unity Mesh is an engine object that garbage collection does not free, so the old
            // one is destroyed explicitly; Destroy takes effect at the end of the frame.
            UnityEngine.Object.Destroy(mesh);
        }
        mesh = new Mesh();
        // Each copy is sized by its cursor; a build with 10 exposed faces copies 40 vertices and
        // 60 indices.
        var newVerts = new Vector3[indexVerts];
        Array.Copy(verts, newVerts, indexVerts);
        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count, which is zero on a new Mesh.
        mesh.vertices = newVerts;

        var newTrigs = new int[indexTrigs];
        Array.Copy(trigs, newTrigs, indexTrigs);
        mesh.triangles = newTrigs;

        var newColors = new Color32[indexVerts];
        Array.Copy(colors, newColors, indexVerts);
        // colors32 and uv must have one entry per vertex, which holds because all three copies use
        // indexVerts.
        mesh.colors32 = newColors;

        var newUV = new Vector2[indexVerts];
        Array.Copy(uv, newUV, indexVerts);
        mesh.uv = newUV;

        // A minichunk whose faces were all culled returns false, but its mesh has already been
        // replaced with an empty one.
        return (indexTrigs > 0);
    }

    /// <summary>
    /// Appends two crossed vertical quads along the current cell's diagonals, each listed in both
    /// windings so it shows from either side. It reads ix, iy, iz and both cursors as BuildFaces
    /// leaves them, so its result belongs to the cell being visited only when it is called during a
    /// build.
    /// </summary>
    public static void DrawCross(Block b)
    {
        Vector3 v000 = new Vector3(ix + 0, iy + 0, iz + 0);
        Vector3 v001 = new Vector3(ix + 0, iy + 0, iz + 1);
        Vector3 v010 = new Vector3(ix + 0, iy + 1, iz + 0);
        Vector3 v011 = new Vector3(ix + 0, iy + 1, iz + 1);
        Vector3 v100 = new Vector3(ix + 1, iy + 0, iz + 0);
        Vector3 v101 = new Vector3(ix + 1, iy + 0, iz + 1);
        Vector3 v110 = new Vector3(ix + 1, iy + 1, iz + 0);
        Vector3 v111 = new Vector3(ix + 1, iy + 1, iz + 1);

        //Diagonal 1
        verts[indexVerts + 0] = v000;
        verts[indexVerts + 1] = v010;
        verts[indexVerts + 2] = v101;
        verts[indexVerts + 3] = v111;

        // Slots are written at indexVerts + 0 to + 7 without moving the cursor; both cursors
        // advance once at the end.
        uv[indexVerts + 0] = b.texturePos;
        uv[indexVerts + 1] = b.texturePosY;
        uv[indexVerts + 2] = b.texturePosX;
        uv[indexVerts + 3] = b.texturePosXY;

        //Diagonal 2
        verts[indexVerts + 4] = v100;
        verts[indexVerts + 5] = v110;
        verts[indexVerts + 6] = v001;
        verts[indexVerts + 7] = v011;

        uv[indexVerts + 4] = b.texturePos;
        uv[indexVerts + 5] = b.texturePosY;
        uv[indexVerts + 6] = b.texturePosX;
        uv[indexVerts + 7] = b.texturePosXY;

        // Cross quads get plain white instead of an occlusion colour, so no neighbour lookups are
        // made.
        Color32 white = Color.white;
        colors[indexVerts + 0] = white;
        colors[indexVerts + 1] = white;
        colors[indexVerts + 2] = white;
        colors[indexVerts + 3] = white;

        colors[indexVerts + 4] = white;
        colors[indexVerts + 5] = white;
        colors[indexVerts + 6] = white;
        colors[indexVerts + 7] = white;

        //Front 1
        trigs[indexTrigs + 0] = indexVerts + 2;
        // The Front and Back triangle sets reuse the same four vertices in opposite windings, so
        // each plane has a front-facing pair from either side.
        trigs[indexTrigs + 1] = indexVerts + 3;
        trigs[indexTrigs + 2] = indexVerts + 1;
        trigs[indexTrigs + 3] = indexVerts + 0;
        trigs[indexTrigs + 4] = indexVerts + 2;
        trigs[indexTrigs + 5] = indexVerts + 1;

        //Back 1
        trigs[indexTrigs + 6] = indexVerts + 2;
        trigs[indexTrigs + 7] = indexVerts + 1;
        trigs[indexTrigs + 8] = indexVerts + 3;
        trigs[indexTrigs + 9] = indexVerts + 0;
        trigs[indexTrigs + 10] = indexVerts + 1;
        trigs[indexTrigs + 11] = indexVerts + 2;

        //Front 2
        trigs[indexTrigs + 12] = indexVerts + 6;
        trigs[indexTrigs + 13] = indexVerts + 7;
        trigs[indexTrigs + 14] = indexVerts + 5;
        trigs[indexTrigs + 15] = indexVerts + 4;
        trigs[indexTrigs + 16] = indexVerts + 6;
        trigs[indexTrigs + 17] = indexVerts + 5;

        //Back 2
        trigs[indexTrigs + 18] = indexVerts + 6;
        trigs[indexTrigs + 19] = indexVerts + 5;
        trigs[indexTrigs + 20] = indexVerts + 7;
        trigs[indexTrigs + 21] = indexVerts + 4;
        trigs[indexTrigs + 22] = indexVerts + 5;
        trigs[indexTrigs + 23] = indexVerts + 6;

        // A cross always adds 8 vertices and 24 indices, three indices per vertex against 1.5 for
        // cube faces.
        indexVerts += 8;
        indexTrigs += 24;
    }



    //2x2 ambient occlusion
    static int AO2(bool side1, bool side2, bool corner)
    {
        // Both sides opaque gives 2 whatever the corner is; any single opaque neighbour gives 1;
        // none gives 0, so results fit sideColors columns 0 to 2.
        if (side1 && side2) return 2;
        if (side1 || side2 || corner) return 1;

        return 0;
    }
    static int AO2Flattened(bool side1, bool side2, bool corner, bool outface)
    {
        // && binds tighter than ||, so this reads (side1 && side2) || outface; when it is false at
        // most one side is true, so the sum below is also at most 2.
        if (side1 && side2 || outface) return 2;

        return ((side1) ? 1 : 0) + ((side2) ? 1 : 0) + ((corner) ? 1 : 0);
    }

    /// <summary>
    /// Block form of AO2 that tests each block's opaque flag.
    /// </summary>
    static int AO2(Block side1, Block side2, Block corner) { return AO2(side1.opaque, side2.opaque, corner.opaque); }
    /// <summary>
    /// Block form of AO2Flattened; outface is tested by bottomOpaque rather than opaque.
    /// </summary>
    static int AO2Flattened(Block side1, Block side2, Block corner, Block outface) { return AO2Flattened(side1.opaque, side2.opaque, corner.opaque, outface.bottomOpaque); }
}
