/*
 * Finds the first solid block a ray reaches within a distance. Cast first tests the block holding
 * the origin, then walks the grid one cell at a time, using intbound to find how far along the ray
 * each axis next crosses a cell boundary; at each cell whose block is raycastSolid it intersects
 * the ray with that block's raycastBounds box through LineSegmentBoxIntersection and returns the
 * first box it meets. The result holds the block position, the normal of the face entered, a hit
 * flag and, for box hits, the distance. CastOld walks the same way but counts the whole cell as
 * hit, with no box test.
 */
using System.Collections.Generic;
using UnityEngine;

public class Raycast
{
	/// <summary>
	/// face is the outward normal of the side the ray entered, such as (0, 1, 0) for a top face;
	/// distance is set only by box tests and stays 0 otherwise.
	/// </summary>
	public readonly Vector3 face, block;
	public bool hit;
	public float distance;

	Raycast (Vector3 face, Vector3 block, bool hit)
	{
		this.face = face;
		this.block = block;
		this.hit = hit;
	}

	public static Raycast CastOld (Vector3 origin, Vector3 dir, float rad)
	{
		int x = Mathf.FloorToInt (origin.x);
		int y = Mathf.FloorToInt (origin.y);
		int z = Mathf.FloorToInt (origin.z);

		float dx = dir.x;
		float dy = dir.y;
		float dz = dir.z;

		// Mathf.Sign gives 1 for zero, so a zero component has step 1, tDelta 1/0 = infinity and
		// an infinite tMax, and that axis never advances.
		int stepX = (int)Mathf.Sign (dx);
		int stepY = (int)Mathf.Sign (dy);
		int stepZ = (int)Mathf.Sign (dz);

		// tMax is how far along the ray, in multiples of dir, the next boundary on that axis lies.
		// With origin.x = 2.3 and dx = 0.5 it is (1 - 0.3) / 0.5 = 1.4; with dx = -0.5 it is 0.3 /
		// 0.5 = 0.6.
		float tMaxX = intbound (origin.x, dx);
		float tMaxY = intbound (origin.y, dy);
		float tMaxZ = intbound (origin.z, dz);

		// tDelta is the t needed to cross one whole cell, 1 / |d|.
		float tDeltaX = stepX / dx;
		float tDeltaY = stepY / dy;
		float tDeltaZ = stepZ / dz;

		Vector3 face = Vector3.zero;

		if (dx == 0 && dy == 0 && dz == 0) {
			Debug.Log ("Direction is zero vector");
			return null;
		}

		// Puts the reach into the same t units: with |dir| = 2 and rad = 8 the walk stops past t =
		// 4.
		rad /= Mathf.Sqrt (dx * dx + dy * dy + dz * dz);

		bool currBlockSolid = false;
		while (true) {
			// Steps along whichever axis reaches its boundary first; an x and y tie goes on to the
			// y and z comparison, and ties with z step z. The walk ends once that next crossing
			// lies past the reach.
			if (tMaxX < tMaxY) {
				if (tMaxX < tMaxZ) {
					if (tMaxX > rad)
						break;
					x = x + stepX;
					tMaxX = tMaxX + tDeltaX;
					face.x = -stepX;
					face.y = 0;
					face.z = 0;
				} else {
					if (tMaxZ > rad)
						break;
					z = z + stepZ;
					tMaxZ = tMaxZ + tDeltaZ;
					face.x = 0;
					face.y = 0;
					face.z = -stepZ;
				}
			} else {
				if (tMaxY < tMaxZ) {
					if (tMaxY > rad)
						break;
					y = y + stepY;
					tMaxY = tMaxY + tDeltaY;
					face.x = 0;
					face.y = -stepY;
					face.z = 0;
				} else {
					if (tMaxZ > rad)
						break;
					z = z + stepZ;
					tMaxZ = tMaxZ + tDeltaZ;
					face.x = 0;
					face.y = 0;
					face.z = -stepZ;
				}
			}

			if (World.GetBlock (x, y, z).raycastSolid) {
				currBlockSolid = true;
				break;
			}
		}

		// If the reach ran out, hit is false and block is the last empty cell entered.
		return new Raycast (face, new Vector3 (x, y, z), currBlockSolid);
	}

	public static Raycast LineSegmentBoxIntersection (Vector3 origin, Vector3 dir, Vector3 blockPos, Bounds bounds)
	{
		// The box spans blockPos + offset1 to blockPos + end; each range test below accepts the
		// two corners in either order.
		float minX = blockPos.x + bounds.offset1.x;
		float maxX = blockPos.x + bounds.end.x;
		float minY = blockPos.y + bounds.offset1.y;
		float maxY = blockPos.y + bounds.end.y;
		float minZ = blockPos.z + bounds.offset1.z;
		float maxZ = blockPos.z + bounds.end.z;

		List<Raycast> rcs = new List<Raycast>();

		//x min
		float xDist1 = (minX - origin.x) / dir.x;
		// xDist1 is the t where the ray meets the plane x = minX, and the y and z there must lie
		// inside the face. When dir.x is zero the division gives infinity or NaN, the checks fail
		// and the face is skipped.
		float yXDist1 = origin.y + dir.y * xDist1;
		float zxDist1 = origin.z + dir.z * xDist1;
		if ((yXDist1 >= minY && yXDist1 <= maxY) || (yXDist1 >= maxY && yXDist1 <= minY)) {
			if ((zxDist1 >= minZ && zxDist1 <= maxZ) || (zxDist1 >= maxZ && zxDist1 <= minZ)) {
				Raycast rc = new Raycast (new Vector3 (-1, 0, 0), blockPos, true);
				// distance is the straight-line distance from origin to the hit point, which
				// equals t when dir has unit length, as Cast passes it.
				rc.distance = Vector3.Distance (origin, new Vector3 (minX, yXDist1, zxDist1));
				rcs.Add (rc);
			}
		}

		//x max
		float xDist2 = (maxX - origin.x) / dir.x;
		float yXDist2 = origin.y + dir.y * xDist2;
		float zxDist2 = origin.z + dir.z * xDist2;
		if ((yXDist2 >= minY && yXDist2 <= maxY) || (yXDist2 >= maxY && yXDist2 <= minY)) {
			if ((zxDist2 >= minZ && zxDist2 <= maxZ) || (zxDist2 >= maxZ && zxDist2 <= minZ)) {
				Raycast rc = new Raycast (new Vector3 (1, 0, 0), blockPos, true);
				rc.distance = Vector3.Distance (origin, new Vector3 (maxX, yXDist2, zxDist2));
				rcs.Add (rc);
			}
		}

		//y min
		float yDist1 = (minY - origin.y) / dir.y;
		float xYDist1 = origin.x + dir.x * yDist1;
		float zyDist1 = origin.z + dir.z * yDist1;
		if ((xYDist1 >= minX && xYDist1 <= maxX) || (xYDist1 >= maxX && xYDist1 <= minX)) {
			if ((zyDist1 >= minZ && zyDist1 <= maxZ) || (zyDist1 >= maxZ && zyDist1 <= minZ)) {
				Raycast rc = new Raycast (new Vector3 (0, -1, 0), blockPos, true);
				rc.distance = Vector3.Distance (origin, new Vector3 (xYDist1, minY, zyDist1));
				rcs.Add (rc);
			}
		}

		//y max
		float yDist2 = (maxY - origin.y) / dir.y;
		float xYDist2 = origin.x + dir.x * yDist2;
		float zyDist2 = origin.z + dir.z * yDist2;
		if ((xYDist2 >= minX && xYDist2 <= maxX) || (xYDist2 >= maxX && xYDist2 <= minX)) {
			if ((zyDist2 >= minZ && zyDist2 <= maxZ) || (zyDist2 >= maxZ && zyDist2 <= minZ)) {
				Raycast rc = new Raycast (new Vector3 (0, 1, 0), blockPos, true);
				rc.distance = Vector3.Distance (origin, new Vector3 (xYDist2, maxY, zyDist2));
				rcs.Add (rc);
			}
		}

		//z min
		float zDist1 = (minZ - origin.z) / dir.z;
		float yZDist1 = origin.y + dir.y * zDist1;
		float xzDist1 = origin.x + dir.x * zDist1;
		if ((yZDist1 >= minY && yZDist1 <= maxY) || (yZDist1 >= maxY && yZDist1 <= minY)) {
			if ((xzDist1 >= minX && xzDist1 <= maxX) || (xzDist1 >= maxX && xzDist1 <= minX)) {
				Raycast rc = new Raycast (new Vector3 (0, 0, -1), blockPos, true);
				rc.distance = Vector3.Distance (origin, new Vector3 (xzDist1, yZDist1, minZ));
				rcs.Add (rc);
			}
		}

		//z max
		float zDist2 = (maxZ - origin.z) / dir.z;
		float yZDist2 = origin.y + dir.y * zDist2;
		float xzDist2 = origin.x + dir.x * zDist2;
		if ((yZDist2 >= minY && yZDist2 <= maxY) || (yZDist2 >= maxY && yZDist2 <= minY)) {
			if ((xzDist2 >= minX && xzDist2 <= maxX) || (xzDist2 >= maxX && xzDist2 <= minX)) {
				Raycast rc = new Raycast (new Vector3 (0, 0, 1), blockPos, true);
				rc.distance = Vector3.Distance (origin, new Vector3 (xzDist2, yZDist2, maxZ));
				rcs.Add (rc);
			}
		}

		// Keeps the nearest face. For a unit box at the origin, origin (0.5, 3, 0.5) and dir (0,
		// -1, 0), the top face at distance 2 beats the bottom at 3 and the x and z faces are
		// skipped, giving face (0, 1, 0).
		if (rcs.Count > 0) {
			Raycast minRaycast = rcs [0];
			for (int i = 1; i < rcs.Count; i++) {
				Raycast nextRC = rcs [i];
				if (nextRC.distance < minRaycast.distance) {
					minRaycast = nextRC;
				}
			}
			return minRaycast;
		}

		// No face matched: a miss with zero vectors.
		return new Raycast (Vector3.zero, Vector3.zero, false);
	}

	public static Raycast Cast (Vector3 origin, Vector3 dir, float rad)
	{
		int x = Mathf.FloorToInt (origin.x);
		int y = Mathf.FloorToInt (origin.y);
		int z = Mathf.FloorToInt (origin.z);

		// The walk checks only cells it steps into, so the block holding the origin is tested
		// first; a hit past rad is returned with hit false, and a miss of a partial box falls
		// through to the walk.
		if (World.GetBlock (x, y, z).raycastSolid) {
			Raycast currBlockRay = LineSegmentBoxIntersection (origin, dir.normalized, new Vector3 (x, y, z), World.GetBlock (x, y, z).raycastBounds);
			if (currBlockRay.hit) {
				if (currBlockRay.distance > rad) {
					currBlockRay.hit = false;
				}
				return currBlockRay;
			}
		}

		float dx = dir.x;
		float dy = dir.y;
		float dz = dir.z;

		int stepX = (int)Mathf.Sign (dx);
		int stepY = (int)Mathf.Sign (dy);
		int stepZ = (int)Mathf.Sign (dz);

		float tMaxX = intbound (origin.x, dx);
		float tMaxY = intbound (origin.y, dy);
		float tMaxZ = intbound (origin.z, dz);

		float tDeltaX = stepX / dx;
		float tDeltaY = stepY / dy;
		float tDeltaZ = stepZ / dz;

		Vector3 face = Vector3.zero;

		if (dx == 0 && dy == 0 && dz == 0) {
			Debug.Log ("Direction is zero vector");
			return null;
		}

		rad /= Mathf.Sqrt (dx * dx + dy * dy + dz * dz);

		bool currBlockSolid = false;
		while (true) {
			if (tMaxX < tMaxY) {
				if (tMaxX < tMaxZ) {
					if (tMaxX > rad)
						break;
					x = x + stepX;
					tMaxX = tMaxX + tDeltaX;
					face.x = -stepX;
					face.y = 0;
					face.z = 0;
				} else {
					if (tMaxZ > rad)
						break;
					z = z + stepZ;
					tMaxZ = tMaxZ + tDeltaZ;
					face.x = 0;
					face.y = 0;
					face.z = -stepZ;
				}
			} else {
				if (tMaxY < tMaxZ) {
					if (tMaxY > rad)
						break;
					y = y + stepY;
					tMaxY = tMaxY + tDeltaY;
					face.x = 0;
					face.y = -stepY;
					face.z = 0;
				} else {
					if (tMaxZ > rad)
						break;
					z = z + stepZ;
					tMaxZ = tMaxZ + tDeltaZ;
					face.x = 0;
					face.y = 0;
					face.z = -stepZ;
				}
			}

			if (World.GetBlock (x, y, z).raycastSolid) {
				Raycast ray = LineSegmentBoxIntersection (origin, dir.normalized, new Vector3 (x, y, z), World.GetBlock (x, y, z).raycastBounds);
				// A solid block whose box the ray misses, such as a partial block, does not stop
				// the walk.
				if (ray.hit) {
					// The hit's distance is measured along the normalized dir, so it is held to the
					// whole reach, not to the reach in units of dir.
					if (ray.distance > rad * dir.magnitude) {
						ray.hit = false;
					}
					return ray;
				}
			}
		}

		// Reached only when the reach runs out, so hit is false here.
		return new Raycast (face, new Vector3 (x, y, z), currBlockSolid);
	}

	/// <summary>
	/// A negative direction is mirrored into a positive one, so the same formula measures the
	/// distance to the lower boundary.
	/// </summary>
	private static float intbound (float s, float ds)
	{
		if (ds < 0) {
			return intbound (-s, -ds);
		} else {
			s = mod (s, 1);
			// problem is now s+t "=" 1
			return (1 - s) / ds;
		}
	}

	/// <summary>
	/// Remainder in [0, modulus) for a positive modulus, unlike % alone: mod(-2.3, 1) is 0.7.
	/// </summary>
	private static float mod (float val, float modulus)
	{
		return ((val % modulus) + modulus) % modulus;
	}
}
