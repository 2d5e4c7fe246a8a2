// Stand-in for the Unity engine: Unity, its renderer and the phone cannot run here, so these plain classes
// hold only the members that the project and the example host call, and keep the state that the code
// reads back. What the engine would do on the phone (open a page, broadcast, play a sound) is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using StbImageWriteSharp;

namespace UnityEngine
{
    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + new Vector3((b.x - a.x) * t, (b.y - a.y) * t, (b.z - a.z) * t);
    }

    /// <summary>A rotation kept as its Euler angles, each read back in 0..360 as the engine gives them.</summary>
    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion identity => new Quaternion(Vector3.zero);
        public static Quaternion Euler(Vector3 euler) => new Quaternion(new Vector3(Turn(euler.x), Turn(euler.y), Turn(euler.z)));
        static float Turn(float angle) => (angle % 360 + 360) % 360;
    }

    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a);

    public enum TextureFormat { RGB24 }

    public static class Mathf
    {
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static float Abs(float f) => MathF.Abs(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        /// <summary>Where the pointer is, in screen pixels; the host sets it as the user moves it.</summary>
        public static Vector3 mousePosition { get; set; }
    }

    public static class Screen
    {
        public static int width => 1440;
        public static int height => 2560;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine("Device: page opened: " + url);
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)));
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets() { }
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Copies the object with its components and children, named "(Clone)", at the scene's root.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.Copy();
            copy.name += "(Clone)";
            return copy;
        }

        public static void DestroyImmediate(Object obj) { }
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGB24, bool mipmap = false)
        {
            this.width = width;
            this.height = height;
        }

        public void Compress(bool highQuality) { }

        /// <summary>The renderer is not rebuilt: the texture stays a blank image.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }

        public byte[] EncodeToJPG()
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, stream, 75);
            return stream.ToArray();
        }
    }

    public class GameObject : Object
    {
        /// <summary>The loaded scene's objects, which Find searches.</summary>
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();

        /// <summary>Every object here is a UI object, so its transform is a RectTransform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            AddComponent<RectTransform>();
            scene.Add(this);
        }

        public Transform transform => GetComponent<Transform>();

        public static GameObject Find(string name) => scene.Find(obj => obj.name == name);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Invoke("OnEnable", 0);
            return component;
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name);
            copy.components = components.Select(component => component.CopyTo(copy)).ToList();
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        /// <summary>In screen pixels: the parents' places added up (UI parents are neither turned nor scaled here).</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>The scene's parents are never turned, so the world rotation is the local one.</summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform GetChild(int index) => children[index];

        /// <summary>Moves the transform to the end of the new parent's children, keeping its local values.</summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal override Component CopyTo(GameObject owner)
        {
            Transform copy = (Transform)base.CopyTo(owner);
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>Anchors and pivot sit at the centre, so the anchored position is the local one.</summary>
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the routine, and each routine it yields, at once.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner)
                {
                    StartCoroutine(inner);
                }
            }
        }

        /// <summary>Calls the named method, private ones too, at once.</summary>
        public void Invoke(string methodName, float time)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class AudioSource : Component
    {
        public void Play() => Console.WriteLine("Device: sound played");
    }

    public class WaitForEndOfFrame { }

    public class WWWForm
    {
        internal MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value) => content.Add(new StringContent(value), fieldName);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            content.Add(part, fieldName, fileName);
        }
    }

    /// <summary>Posts the form as multipart/form-data when made; error is null on success, else the reason.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        public string error { get; }

        public WWW(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = client.PostAsync(url, form.content).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase + ": " + response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose() { }
    }

    /// <summary>A Java object on the phone: it keeps the calls made on it, and prints the calls that act.</summary>
    public class AndroidJavaObject : IDisposable
    {
        string text;

        public AndroidJavaObject(string className) => text = className;

        string CallText(string methodName, object[] args) => text + "." + methodName + "(" + string.Join(", ", args) + ")";

        public T Call<T>(string methodName, params object[] args)
        {
            text = CallText(methodName, args);
            return default;
        }

        public void Call(string methodName, params object[] args) => Console.WriteLine("Device: " + CallText(methodName, args));

        /// <summary>A string field reads as its name; any other is an object named after it.</summary>
        public T GetStatic<T>(string fieldName) => (T)(typeof(T) == typeof(string) ? fieldName : (object)new AndroidJavaObject(text + "." + fieldName));

        public T CallStatic<T>(string methodName, params object[] args) => (T)(object)new AndroidJavaObject(CallText(methodName, args));

        public override string ToString() => text;

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Unloads the scene (its scripts get OnDisable) and starts the next one from no objects; the host builds them.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (MonoBehaviour script in GameObject.scene.SelectMany(obj => obj.components).OfType<MonoBehaviour>())
            {
                script.Invoke("OnDisable", 0);
            }
            GameObject.scene.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; }
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
    }

    public class RawImage : Component
    {
        public Texture texture { get; set; }
    }

    public class InputField : Component
    {
        public string text { get; set; } = string.Empty;
    }

    public class CanvasScaler : Component
    {
        public Vector2 referenceResolution { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The scene's event system, which hands pointer drags to OnDrag; the host plays its part.</summary>
    public class EventSystem : MonoBehaviour { }
}
