// Stand-in for the maker's shared libraries: the cabinet's input codes, the common lobby and error
// states, and the mini-app client that reaches the game's server (here the server stand-in).
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.MiniAppsCommon.Server;
using UniRx;
using ZalmeNo.Internal.Proto.CubeGames;

namespace SolreTec.Common.Device
{
  public enum ECustomInputCode
  {
    FirstButton,
    SecondButton,
    DoubleButton,
    ScrollMoveUp,
    ScrollMoveDown
  }

  public enum EButtonMode
  {
    Down,
    Up
  }
}

namespace SolreTec.CommonStates
{
  /// <summary>
  /// Hands the seat back to the lobby.
  /// </summary>
  public class ToLobbyState : FSMScopeState
  {
    public override string StateName => "ToLobby";

    public ToLobbyState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(() => Model.EventManager.Invoke("ToLobby"));
    }
  }

  /// <summary>
  /// Shows the error, then goes to the lobby after 3 s.
  /// </summary>
  public class OnErrorState : FSMScopeState
  {
    public override string StateName => "OnError";

    public OnErrorState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(() => Model.EventManager.Invoke("UI_ShowError"));
      AddOne(() => Parent.Change("ToLobby"), 3f);
    }
  }
}

namespace SolreTec.MiniAppsCommon.Client
{
  /// <summary>
  /// Sends the seats' requests to the server and sets its pushes for place p as "P{p}SplitPilotResponse"
  /// on the application's model, on the main thread.
  /// </summary>
  public class MiniAppsGameClient
  {
    private readonly SplitPilotServer server;

    public static MiniAppsGameClient Instance { get; set; }

    public MiniAppsGameClient(SplitPilotServer server)
    {
      this.server = server;
      server.Pushed += (place, response) => MainThreadDispatcher.Post(() =>
        org.ElvoMex.Core.Settings.Model.Set($"P{place}SplitPilotResponse", response));
    }

    public IObservable<PClientResponse> Request(PSplitPilotGameRequest request, object x, uint place) =>
      new AnonymousObservable<PClientResponse>(observer =>
      {
        PClientResponse response;
        try
        {
          response = server.Handle(request, place);
        }
        catch (Exception ex)
        {
          observer.OnError(ex);
          return;
        }
        observer.OnNext(response);
        observer.OnCompleted();
      });
  }
}
