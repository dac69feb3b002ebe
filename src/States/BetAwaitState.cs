/*
 * Waits for the player to place a bet. The first button's release sends a bet request with the
 * chosen BetValue, unless it exceeds BalanceValue. On success it marks the player in-game, moves
 * to "Fly" and applies the returned balance and pilot state. The second button and the scroll
 * wheel change BetArrayIndex.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Device;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.CubeGames;
using UniRx;

namespace SolreTec.Cappadocia.States
{
  public class BetAwaitState : FSMScopeState
  {
    public override string StateName => "BetAwait";

    protected override bool CanLeaveToLobbyOnStart => true;

    public BetAwaitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
      this.Bind<ECustomInputCode, EButtonMode>("OnPlayerInputEvent", InputReceived);
    }

    /// <summary>
    /// Blocks repeat bet requests while one is pending; cleared on every Enter.
    /// </summary>
    bool reqSent;

    public void Enter()
    {
      Model.EventManager.Invoke("AwaitingBet");
      reqSent = false;
    }

    void InputReceived(ECustomInputCode input, EButtonMode mode)
    {
      if (!reqSent && input == ECustomInputCode.FirstButton && mode == EButtonMode.Up)
      {
        // Shows an insufficient-balance message and sends nothing, leaving reqSent false so the
        // player can lower the bet and retry.
        if (Model.Get<ulong>("BetValue") > Model.Get<ulong>("BalanceValue"))
        {
          Model.EventManager.Invoke("UI_InsufficientBalance");
          return;
        }

        MiniAppsGameClient.Instance.Request(
            new PSplitPilotGameRequest
            {
              Bet = new PSplitPilotBet
              {
                Place = (uint) PlayerIndex,
                Bet = Model.Get<ulong>("BetValue")
              }
            }, null, (uint) PlayerIndex)
          .ObserveOnMainThread()
          .Subscribe(res =>
            {
              Model.Set("PlayerUIState", PlayerUIStates.InGame);

              Parent.Change("Fly");
              // Balances are indexed from zero while player indices start at one, so player 1
              // reads Balances[0].
              ServerToClient.Upd_Balance(res.Balances[PlayerIndex - 1], true);
              ServerToClient.Upd_PilotState(PlayerIndex, res);
            },
            OnServerRequestError);
        reqSent = true;
      }

      // The second button only increases the index, while the scroll wheel moves it either way.
      if (input == ECustomInputCode.SecondButton && mode == EButtonMode.Up)
      {
        Model.Inc("BetArrayIndex");
      }

      if (input == ECustomInputCode.ScrollMoveUp && mode == EButtonMode.Down)
      {
        Model.Inc("BetArrayIndex");
      }
      else if (input == ECustomInputCode.ScrollMoveDown && mode == EButtonMode.Down)
      {
        Model.Dec("BetArrayIndex");
      }
    }
  }
}
