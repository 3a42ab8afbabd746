// A stand-in for the Unity engine: meshes, textures, materials and cameras, with the members that
// the game's scripts and the example host call. There is no renderer: draws are counted.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        /// <summary>
        /// Puts the meshes one after another, each moved by its instance's translation, with their
        /// triangles renumbered to the joined vertices.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> newVertices = new List<Vector3>();
            List<int> newTriangles = new List<int>();
            List<Color32> newColors = new List<Color32>();
            List<Vector2> newUV = new List<Vector2>();
            foreach (CombineInstance instance in combine)
            {
                Vector3 move = new Vector3(instance.transform.m03, instance.transform.m13, instance.transform.m23);
                int first = newVertices.Count;
                foreach (Vector3 vertex in instance.mesh.vertices)
                {
                    newVertices.Add(vertex + move);
                }
                foreach (int index in instance.mesh.triangles)
                {
                    newTriangles.Add(first + index);
                }
                newColors.AddRange(instance.mesh.colors32);
                newUV.AddRange(instance.mesh.uv);
            }
            vertices = newVertices.ToArray();
            triangles = newTriangles.ToArray();
            colors32 = newColors.ToArray();
            uv = newUV.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public static class Graphics
    {
        /// <summary>What was drawn in this frame, for the host to show.</summary>
        public static int meshesDrawn { get; private set; }
        public static int trianglesDrawn { get; private set; }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
            meshesDrawn++;
            trianglesDrawn += mesh.triangles.Length / 3;
        }

        internal static void BeginFrame()
        {
            meshesDrawn = 0;
            trianglesDrawn = 0;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }

        public bool SetPass(int pass) => true;
    }

    public enum FilterMode { Point, Bilinear }

    public enum TextureFormat { ARGB32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels start clear; with no frame drawn, ReadPixels leaves them as they are.</summary>
    public class Texture2D : Texture
    {
        readonly Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[i * 4] = pixels[i].r;
                data[i * 4 + 1] = pixels[i].g;
                data[i * 4 + 2] = pixels[i].b;
                data[i * 4 + 3] = pixels[i].a;
            }
            MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    /// <summary>A camera with a 60 degree vertical field of view, turned by its object's eulerAngles.</summary>
    public class Camera : Behaviour
    {
        /// <summary>The scene's first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in Engine.sceneObjects)
                {
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.enabled && gameObject.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Rect pixelRect { get; set; }
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>Calls OnPostRender on the behaviours of this camera's object, enabled or not.</summary>
        public void Render()
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Engine.Send(behaviour, "OnPostRender");
                }
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        /// <summary>
        /// From the object's position through the viewport point: x of eulerAngles is the pitch and
        /// y the yaw, in degrees, so straight ahead is (sin yaw cos pitch, -sin pitch, cos yaw cos pitch).
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float halfHeight = (float)Math.Tan(Math.PI / 6);
            float right = (position.x - 0.5f) * 2f * halfHeight * aspect;
            float up = (position.y - 0.5f) * 2f * halfHeight;
            float pitch = transform.eulerAngles.x * Mathf.PI / 180f;
            float yaw = transform.eulerAngles.y * Mathf.PI / 180f;
            // Turned by the pitch about x, then by the yaw about y.
            float y = up * Mathf.Cos(pitch) - Mathf.Sin(pitch);
            float z = up * Mathf.Sin(pitch) + Mathf.Cos(pitch);
            Vector3 direction = new Vector3(right * Mathf.Cos(yaw) + z * Mathf.Sin(yaw), y, z * Mathf.Cos(yaw) - right * Mathf.Sin(yaw));
            return new Ray(transform.position, direction);
        }
    }
}
