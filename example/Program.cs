/*
 * Runs two cabinet seats against the in-process server as a console loop. Main wires up the
 * server, the client singleton and both seats, and binds UI events to console output. Standard
 * input goes to a background thread that only posts lines to the main-thread queue. Each pass of
 * the loop runs one 0.1 s frame, which drains that queue, starts and updates the scripts and
 * advances paths, then prints any seat whose status line changed.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using org.ElvoMex.Core;
using SolreTec.Cappadocia;
using SolreTec.Common.Device;
using SolreTec.MiniAppsCommon.Client;
using SolreTec.MiniAppsCommon.Server;
using TMPro;
using UniRx;
using UnityEngine;

/// <summary>
/// Plays the host's part: the server stand-in, the two-seat scene Unity would load, 10 frames a second,
/// and typed `<seat> <button>` lines as the cabinet's buttons.
/// </summary>
public static class Program
{
  private static readonly string[] UiEvents =
    {"UI_InsufficientBalance", "UI_CantLeaveToLobby", "ToLobby", "UI_ShowError", "GameLost"};

  public static void Main()
  {
    // Two places, each starting at 100000 hundredths (1000.00), with bets from 1.00 to 50.00.
    var server = new SplitPilotServer(2, 100000, new ulong[] {100, 200, 500, 1000, 5000}, Environment.TickCount);
    // The client subscribes to the server's pushes in its constructor, so it must exist before the
    // timer starts or early ticks find no handler.
    MiniAppsGameClient.Instance = new MiniAppsGameClient(server);
    // Ticks come every 250 ms of real time on a timer thread, and their pushes reach the seats
    // through the main-thread queue.
    server.StartTimer();

    var seats = new[] {BuildSeat(1), BuildSeat(2)};
    var lines = new string[seats.Length];
    foreach (var seat in seats)
    {
      // Each loop iteration captures its own seat and name, so every handler prints the seat and
      // event it was bound for.
      foreach (var name in UiEvents) seat.Model.EventManager.Bind(name, () => Print(seat, name));
      seat.Model.EventManager.Bind<ulong>("UI_ShowWinSum", sum => Print(seat, $"UI_ShowWinSum {GameUtils.FormatValue(sum)}"));
    }

    var running = true;
    new Thread(() =>
    {
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        // The loop variable is reused for every line, so each posted action gets its own copy of
        // the text.
        var typed = line;
        // Input runs later on the main thread, inside Frame's drain, so it never runs alongside
        // the scripts.
        MainThreadDispatcher.Post(() => Input(seats, typed));
      }
      // End of input stops the loop through the same queue, so lines posted before it are still
      // handled.
      MainThreadDispatcher.Post(() => running = false);
    }) {IsBackground = true}.Start();

    while (running)
    {
      MonoBehaviour.Frame(0.1f);
      for (var i = 0; i < seats.Length; i++)
      {
        var line = Describe(seats[i]);
        // Assigns and prints in one step, so a seat is printed only when its line differs from the
        // last one.
        if (line != lines[i]) Print(seats[i], lines[i] = line);
      }
      Thread.Sleep(100);
    }
  }

  /// <summary>
  /// Builds one seat as the scene holds it: the scope, its camera and its UI with the game's scripts.
  /// </summary>
  public static BinderScopeExt BuildSeat(int index)
  {
    var root = new GameObject($"Seat{index}");
    var scope = root.AddComponent<BinderScopeExt>();
    scope.PlayerIndex = index;
    Node("Camera", root.transform).gameObject.AddComponent<Camera>();

    var ui = Node("UI", root.transform);
    ui.gameObject.AddComponent<Canvas>();
    ui.gameObject.AddComponent<CappadociaFSM>();
    var kf = Node("KF", ui).gameObject.AddComponent<ViewKF>();
    kf.TargetText = kf.gameObject.AddComponent<TMP_Text>();
    var cash = Node("Cash", ui).gameObject.AddComponent<ViewCashValue>();
    cash.TargetText = cash.gameObject.AddComponent<TMP_Text>();
    ui.gameObject.AddComponent<ViewWinSetter>();
    ui.gameObject.AddComponent<StartShake>();

    var win = ui.gameObject.AddComponent<WinAnimations>();
    win.FlagSource = Node("FlagSource", ui);
    win.FlagEndPoint = Node("FlagEnd", ui);
    win.FlagScaleObj = Node("FlagScale", Node("Flag", ui));
    win.FlagWinText = win.FlagScaleObj.gameObject.AddComponent<TMP_Text>();
    win.KFSource = Node("KFSource", ui);
    win.KFEndPoint = Node("KFEnd", ui);
    win.KFScaleObj = Node("KFScale", Node("KFPiece", ui));
    win.KFText = kf;
    win.CoinPoof = ui.gameObject.AddComponent<ParticleSystem>();
    win.GlowAlpha = ui.gameObject.AddComponent<CanvasGroup>();
    return scope;
  }

  /// <summary>
  /// A press of a cabinet button on a seat, down then up.
  /// </summary>
  public static void Press(BinderScopeExt seat, ECustomInputCode code)
  {
    seat.Model.EventManager.Invoke("OnPlayerInputEvent", code, EButtonMode.Down);
    seat.Model.EventManager.Invoke("OnPlayerInputEvent", code, EButtonMode.Up);
  }

  private static RectTransform Node(string name, Transform parent)
  {
    var node = (RectTransform) new GameObject(name).transform;
    node.parent = parent;
    return node;
  }

  private static void Input(BinderScopeExt[] seats, string line)
  {
    // The button words follow the order of ECustomInputCode, so the index found is the code. For
    // example, "2 double" gives seat 2 and index 2, which is DoubleButton.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var buttons = new[] {"first", "second", "double", "up", "down"};
    var button = words.Length == 2 ? Array.IndexOf(buttons, words[1]) : -1;
    // Lines with other than two words match no seat and get the usage message.
    var seat = seats.FirstOrDefault(s => words.Length == 2 && s.PlayerIndex.ToString() == words[0]);
    if (seat == null || button < 0)
    {
      Console.WriteLine("type <seat> <button>: seat 1 or 2; button first, second, double, up or down");
      return;
    }
    Press(seat, (ECustomInputCode) button);
  }

  private static string Describe(BinderScopeExt seat)
  {
    var kf = seat.GetComponentInChildren<ViewKF>(true).TargetText;
    var cash = seat.GetComponentInChildren<ViewCashValue>(true).TargetText;
    // Anything in angle brackets is removed from the KF text, and a disabled KF text shows as "-".
    var kfText = kf.enabled ? Regex.Replace(kf.text ?? "", "<[^>]+>", "") : "-";
    // Fsm can be null before the seat's states exist, which leaves the state name empty. Missing
    // model keys show as 0.00.
    return $"{seat.Fsm?.Current?.StateName}  KF {kfText}  cash {cash.text}  " +
           $"balance {GameUtils.FormatValue(seat.Model.Get("BalanceValue", 0uL))}  " +
           $"bet {GameUtils.FormatValue(seat.Model.Get("BetValue", 0uL))}";
  }

  private static void Print(BinderScopeExt seat, string text) => Console.WriteLine($"seat {seat.PlayerIndex}: {text}");
}
