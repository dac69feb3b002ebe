/*
 * Entry state: shows the loading screen, then 0.5 s later asks the server for game info. The
 * response is checked step by step (game switched off, missing info, missing bets, missing state),
 * and balance and bet list are applied along the way. A failure at any step is routed to
 * OnServerRequestError and the state never advances. If the server still has a game running, the
 * state re-enters after one second; otherwise it resets win values, stores the tick interval and
 * goes to "Ready".
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.CubeGames;
using UniRx;

namespace SolreTec.Cappadocia.States
{
  public class InitState : FSMScopeState
  {
    public override string StateName => "Init";

    public InitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
      AddOne(SendInitCall, 0.5f);
    }

    public void Enter()
    {
      // Cleared here and set again in ReadyState once setup succeeds.
      Model.Set("IsReady", false);

      Model.EventManager.Invoke("LoadScreenIn");
      Model.EventManager.Invoke("UI_NormalPanels");
    }

    private void SendInitCall()
    {
      Model.EventManager.Invoke("InitGame");

      MiniAppsGameClient.Instance.Request(new PSplitPilotGameRequest {Info = new PSplitPilotInfo()}, null, (uint) PlayerIndex
        )
        .ObserveOnMainThread()
        .Subscribe(OnServerResponse, OnServerRequestError);
    }

    private void OnServerResponse(PClientResponse response)
    {
      try
      {
        if (Model.GetBool("SplitPilotOff"))
        {
          GameDisabledToLobby();
          return;
        }


        var sp = response.SplitPilot;
        if (sp.Info == null)
        {
          throw new System.Exception("'SplitPilot.Info' is null or empty!");
        }

        ServerToClient.Upd_Balance(response.Balances[PlayerIndex - 1], true);

        if (sp.Info.Bets == null || sp.Info.Bets.Count == 0)
        {
          throw new System.Exception("'SplitPilot.Info.Bets' is null or empty!");
        }

        ServerToClient.Upd_BetArr(PlayerIndex, sp.Info.Bets);

        // Sets the index to 0 only when it is absent, keeping an earlier bet choice;
        // CheckAndSetValidBet then validates it against the new bet list.
        if (!Model.ContainsKey("BetArrayIndex"))
          Model.Set("BetArrayIndex", 0);
        ServerToClient.CheckAndSetValidBet(PlayerIndex);

        if (sp.State == null)
        {
          throw new System.Exception("'SplitPilot.State' is null or empty!");
        }

        // Any state other than Unknown means a previous round is still active, so the request is
        // retried instead of starting a new round.
        if (sp.State.GameState != PSplitPilotState.Types.EGameState.Unknown)
        {
          Log.Warn("GameState != Unknown => Previous game is still running. Retrying in 1 sec...");
          AddOne(Parent.ReEnter, 1f);
          return;
        }

        Model.Set("WinAmount", 0uL);
        Model.Set("KfValue", 100uL);

        // ViewKF converts this value from milliseconds to seconds for its animation.
        Model.Set("TickInterval", sp.State.TickInterval);
      }
      catch (System.Exception ex)
      {
        OnServerRequestError(ex);
        return;
      }

      Parent.Change("Ready");
    }
  }
}
