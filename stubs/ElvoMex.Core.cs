// Stand-in for org.ElvoMex.Core, the framework the scripts are written on: the model, its events, the
// binders and the log.
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace org.ElvoMex.Core
{
  /// <summary>
  /// A key-value store that raises "On{key}Changed" with the new value on every Set.
  /// </summary>
  public class Model
  {
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public EventManager EventManager { get; } = new EventManager();

    public T Get<T>(string key, T def = default) => values.TryGetValue(key, out var value) ? (T) value : def;

    public bool GetBool(string key, bool def = false) => Get(key, def);

    public bool ContainsKey(string key) => values.ContainsKey(key);

    public void Set(string key, object value)
    {
      values[key] = value;
      EventManager.Invoke($"On{key}Changed", value);
    }

    public void Inc(string key) => Set(key, Get<int>(key) + 1);

    public void Dec(string key) => Set(key, Get<int>(key) - 1);
  }

  /// <summary>
  /// Named events; a handler gets as many of the raised arguments as it takes.
  /// </summary>
  public class EventManager
  {
    private readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();

    public void Bind(string name, Action handler) => Add(name, handler);
    public void Bind<T>(string name, Action<T> handler) => Add(name, handler);
    public void UnBind<T>(string name, Action<T> handler) => Remove(name, handler);

    internal void Add(string name, Delegate handler)
    {
      if (!handlers.TryGetValue(name, out var list)) handlers[name] = list = new List<Delegate>();
      list.Add(handler);
    }

    internal void Remove(string name, Delegate handler)
    {
      if (handlers.TryGetValue(name, out var list)) list.Remove(handler);
    }

    public void Invoke(string name, params object[] args)
    {
      if (!handlers.TryGetValue(name, out var list)) return;
      // A copy, so handlers may bind and unbind; one unbound meanwhile is skipped.
      foreach (var handler in list.ToList().Where(list.Contains))
      {
        var count = handler.GetType().GetMethod("Invoke").GetParameters().Length;
        handler.DynamicInvoke(args.Take(count).ToArray());
      }
    }
  }

  /// <summary>
  /// What owns a model: a player seat.
  /// </summary>
  public interface IBinderScope
  {
    Model Model { get; }
  }

  /// <summary>
  /// A script bound to the model of its nearest scope; what it binds is unbound when it is destroyed.
  /// </summary>
  public abstract class Binder : MonoBehaviour
  {
    private readonly List<(string name, Delegate handler)> bound = new List<(string, Delegate)>();
    private Model model;

    public Model Model => model ??= GetComponentInParent<IBinderScope>().Model;

    public CPath Path { get; set; }

    protected abstract void BindOnStart();

    private void Start() => BindOnStart();

    private void OnDestroy()
    {
      Path?.StopPath();
      foreach (var (name, handler) in bound) Model.EventManager.Remove(name, handler);
    }

    public void AutoBind(string name, Action handler) => AutoBind(name, (Delegate) handler);

    public void AutoBind<T>(string name, Action<T> handler) => AutoBind(name, (Delegate) handler);

    private void AutoBind(string name, Delegate handler)
    {
      Model.EventManager.Add(name, handler);
      bound.Add((name, handler));
    }

    public CPath CreateNewPath(bool loop) => loop ? CPath.CreateLoop() : CPath.Create();
  }

  public static class Log
  {
    public static void Info(string message) => Console.WriteLine($"[Info] {message}");
    public static void Warn(string message) => Console.WriteLine($"[Warn] {message}");
    public static void Error(string message) => Console.WriteLine($"[Error] {message}");
  }
}

namespace org.ElvoMex.Core.Settings
{
  /// <summary>
  /// The application's model, shared by every seat.
  /// </summary>
  public static class Model
  {
    private static readonly Core.Model model = new Core.Model();

    public static EventManager EventManager => model.EventManager;

    public static void Set(string key, object value) => model.Set(key, value);
  }
}
