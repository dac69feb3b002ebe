// Stand-in for org.ElvoMex.Core's state machine: FSM and the seat-scoped state, with timers and bindings
// that live only while the state is current.
using System;
using System.Collections.Generic;
using System.Linq;
using SolreTec.Common.Device;

namespace org.ElvoMex.Core.FiniteStateMachine
{
  /// <summary>
  /// Named states, one current; a Change made while a state is entered wins.
  /// </summary>
  public class FSM : IDisposable
  {
    private readonly Dictionary<string, FSMScopeState> states = new Dictionary<string, FSMScopeState>();

    public FSMScopeState Current { get; private set; }

    public void Add(FSMScopeState state)
    {
      state.Parent = this;
      states[state.StateName] = state;
    }

    public void Start(string name) => Change(name);

    public void Change(string name)
    {
      Current?.LeaveState();
      Current = states[name];
      Current.EnterState();
    }

    public void ReEnter() => Change(Current.StateName);

    public void DoUpdate(float deltaTime) => Current?.UpdateTimers(deltaTime);

    public void Dispose()
    {
      Current?.LeaveState();
      Current = null;
    }
  }

  /// <summary>
  /// A state of one player's seat, working on the seat's model.
  /// </summary>
  public abstract class FSMScopeState
  {
    private readonly IBinderScope scope;
    private readonly List<Action> enters = new List<Action>();
    private readonly List<(Action action, float delay)> ones = new List<(Action, float)>();
    private readonly List<(string name, Delegate handler)> binds = new List<(string, Delegate)>();
    private List<(Action action, float at)> timers = new List<(Action, float)>();
    private float time;

    protected FSMScopeState(int playerIndex, IBinderScope scope)
    {
      PlayerIndex = playerIndex;
      this.scope = scope;
    }

    public abstract string StateName { get; }

    protected virtual bool CanLeaveToLobbyOnStart => false;

    public int PlayerIndex { get; }
    public Model Model => scope.Model;
    public FSM Parent { get; internal set; }

    protected void AddEnter(Action action) => enters.Add(action);

    /// <summary>
    /// Runs the action once, that long after each entry; added while current, only once, that long
    /// from now.
    /// </summary>
    protected void AddOne(Action action, float seconds)
    {
      if (Parent?.Current == this) timers.Add((action, time + seconds));
      else ones.Add((action, seconds));
    }

    protected void Bind(string name, Action handler) => binds.Add((name, handler));

    protected void Bind<T1, T2>(string name, Action<T1, T2> handler) => binds.Add((name, handler));

    protected void OnServerRequestError(Exception ex)
    {
      Log.Error($"{StateName} of player {PlayerIndex}: {ex.Message}");
      Parent.Change("OnError");
    }

    protected void GameDisabledToLobby() => Parent.Change("ToLobby");

    private void LeaveToLobby(ECustomInputCode input, EButtonMode mode)
    {
      if (input == ECustomInputCode.DoubleButton && mode == EButtonMode.Down) Parent.Change("ToLobby");
    }

    internal void EnterState()
    {
      time = 0;
      timers = ones.Select(one => (one.action, one.delay)).ToList();
      if (CanLeaveToLobbyOnStart)
        Model.EventManager.Add("OnPlayerInputEvent", (Action<ECustomInputCode, EButtonMode>) LeaveToLobby);
      foreach (var (name, handler) in binds) Model.EventManager.Add(name, handler);
      foreach (var action in enters)
      {
        if (Parent.Current != this) return;
        action();
      }
    }

    internal void LeaveState()
    {
      timers = new List<(Action, float)>();
      Model.EventManager.Remove("OnPlayerInputEvent", (Action<ECustomInputCode, EButtonMode>) LeaveToLobby);
      foreach (var (name, handler) in binds) Model.EventManager.Remove(name, handler);
    }

    internal void UpdateTimers(float deltaTime)
    {
      time += deltaTime;
      var current = timers;
      foreach (var timer in current.Where(t => t.at <= time).ToList())
      {
        // A timer that left or re-entered the state drops what was due in the old entry.
        if (current != timers) return;
        current.Remove(timer);
        timer.action();
      }
    }
  }
}
