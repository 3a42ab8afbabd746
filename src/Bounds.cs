/*
 * Axis-aligned box defined by a corner and a size rather than a center. Because it sits in the
 * global namespace, Block.cs uses this Bounds instead of UnityEngine.Bounds.
 */
using UnityEngine;

public class Bounds {

    public readonly Vector3 offset1;
    public readonly Vector3 size;
    public readonly Vector3 end;
    public readonly Vector3 offset2;

    public Bounds(Vector3 start, Vector3 size) {
        offset1 = start;
        this.size = size;
        end = start + size;
        // One unit below end on each axis: a full cube gives (0,0,0), and a slab box ending at
        // (1,0.5,1) gives (0,-0.5,0).
        offset2 = end - new Vector3(1f, 1f, 1f);
    }
}
