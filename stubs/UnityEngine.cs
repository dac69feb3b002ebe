// Stand-in for the Unity engine (the host) and TextMesh Pro: only the members the scripts call, plus
// Frame, the player loop that Unity itself would run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  /// <summary>
  /// Base of every engine object; false as a bool once destroyed.
  /// </summary>
  public class Object
  {
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    /// <summary>
    /// Destroys a GameObject with its children, calling OnDestroy on their behaviours.
    /// </summary>
    public static void Destroy(Object obj)
    {
      // Only GameObjects can be passed here, as the cast throws for a component, and destruction
      // happens at once; Unity also destroys components and delays either until the end of the
      // frame.
      var go = (GameObject) obj;
      foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
      go.destroyed = true;
      GameObject.all.Remove(go);
      foreach (var component in go.components)
      {
        component.destroyed = true;
        if (component is MonoBehaviour behaviour) behaviour.Call("OnDestroy");
      }
    }

    /// <summary>
    /// Inactive objects are included in this stub; Unity's FindObjectsOfType skips them by default.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
      GameObject.all.SelectMany(go => go.components.OfType<T>()).ToArray();
  }

  /// <summary>
  /// A scene node: its components, the first of which is its transform.
  /// </summary>
  public class GameObject : Object
  {
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
      this.name = name;
      // Every transform here is a RectTransform, which Program's Node cast needs; in Unity a plain
      // GameObject gets a Transform and that cast would throw.
      transform = AddComponent<RectTransform>();
      all.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
      var component = new T { name = name, gameObject = this };
      components.Add(component);
      return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public void SetActive(bool value) => activeSelf = value;
  }

  /// <summary>
  /// A part of a GameObject, looked up on it, its parents or its children.
  /// </summary>
  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
      for (var t = transform; t != null; t = t.parent)
      {
        if (t.gameObject.TryGetComponent(out T found)) return found;
      }
      return default;
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
      if (gameObject.TryGetComponent(out T found)) return found;
      return transform.children
        .Where(c => includeInactive || c.gameObject.activeSelf)
        .Select(c => c.GetComponentInChildren<T>(includeInactive))
        .FirstOrDefault(c => c != null);
    }
  }

  public class Transform : Component
  {
    internal readonly List<Transform> children = new List<Transform>();
    private Transform m_parent;

    public Vector3 position;
    public Vector3 localScale = Vector3.one;

    public Transform parent
    {
      get => m_parent;
      set
      {
        m_parent?.children.Remove(this);
        m_parent = value;
        value?.children.Add(this);
      }
    }
  }

  public class RectTransform : Transform
  {
    public Vector3 anchoredPosition;
  }

  public class Behaviour : Component
  {
    public bool enabled = true;
  }

  /// <summary>
  /// A script; Frame calls its Start once and its Update every frame, as the engine would.
  /// </summary>
  public class MonoBehaviour : Behaviour
  {
    private bool started;

    /// <summary>
    /// The player loop, one frame: main-thread callbacks, then Start and Update, then running paths.
    /// </summary>
    public static void Frame(float deltaTime)
    {
      Time.deltaTime = deltaTime;
      UniRx.MainThreadDispatcher.Drain();
      // Only the object's own activeSelf is checked, so a child of an inactive parent still
      // updates here, which Unity would not do; Awake and OnEnable are never called.
      foreach (var behaviour in GameObject.all.Where(go => go.activeSelf).SelectMany(go => go.components)
                 .OfType<MonoBehaviour>().ToList())
      {
        if (!behaviour || !behaviour.enabled) continue;
        if (!behaviour.started)
        {
          behaviour.started = true;
          behaviour.Call("Start");
        }
        behaviour.Call("Update");
      }
      org.ElvoMex.Core.Path.CPath.Advance(deltaTime);
    }

    internal void Call(string method)
    {
      for (var type = GetType(); type != null; type = type.BaseType)
      {
        var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                           BindingFlags.DeclaredOnly, Type.EmptyTypes);
        if (found == null) continue;
        found.Invoke(this, null);
        return;
      }
    }
  }

  public enum RenderMode
  {
    ScreenSpaceOverlay,
    ScreenSpaceCamera
  }

  public class Camera : Behaviour
  {
  }

  public class Canvas : Behaviour
  {
    public RenderMode renderMode;
    public Camera worldCamera;
  }

  public class CanvasGroup : Component
  {
    public float alpha = 1;
  }

  public class ParticleSystem : Component
  {
    public bool isPlaying { get; private set; }

    public void Play(bool withChildren) => isPlaying = true;
    public void Stop(bool withChildren) => isPlaying = false;
  }

  public class HeaderAttribute : Attribute
  {
    public HeaderAttribute(string header)
    {
    }
  }

  public struct Color
  {
  }

  public static class Time
  {
    public static float deltaTime;
  }

  public static class Random
  {
    private static readonly System.Random random = new System.Random();

    public static float Range(float min, float max) => min + (float) random.NextDouble() * (max - min);
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z = 0)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => new Vector3(0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
      t = Math.Clamp(t, 0, 1);
      return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }
  }
}

namespace TMPro
{
  public class TMP_Text : UnityEngine.MonoBehaviour
  {
    public string text;
    public float fontSize = 36;
  }
}
