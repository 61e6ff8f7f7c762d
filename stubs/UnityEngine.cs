// Stand-in for the Unity engine: colours, real vector arithmetic, transforms and game objects
// that only hold a position and a facing, and an active scene that the host sets.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color yellow => new Color(1f, 1f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public Vector3 normalized
        {
            get
            {
                float length = (float)Math.Sqrt(sqrMagnitude);
                // Only an exact zero length gives the zero vector here. Unity returns zero for any
                // length below its epsilon.
                return length > 0f ? new Vector3(x / length, y / length, z / length) : new Vector3(0f, 0f, 0f);
            }
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public class Transform
    {
        public Vector3 position { get; set; }
        /// <summary>
        /// Forward is stored as set, so a vector that is not unit length reads back unchanged.
        /// Unity's setter rotates the transform, and the value reads back normalized.
        /// </summary>
        public Vector3 forward { get; set; } = Vector3.forward;
    }

    public class GameObject
    {
        public Transform transform { get; } = new Transform();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }

    public static class SceneManager
    {
        private static Scene _activeScene;

        public static Scene GetActiveScene()
        {
            return _activeScene;
        }

        public static void SetActiveScene(Scene scene)
        {
            _activeScene = scene;
        }
    }
}
