/*
 * Cashes out: stops deriving the win from the multiplier, sends a Take request, and stores the
 * server's win and multiplier. It then moves to "Take" whether or not bet info came back.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.CubeGames;
using UniRx;

namespace SolreTec.Cappadocia.States
{
  public class TakeAwaitState : FSMScopeState
  {
    public override string StateName => "TakeAwait";

    public TakeAwaitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
    }

    private PSplitPilotState State => Model.Get<PSplitPilotState>($"P{PlayerIndex}State");

    public void Enter()
    {
      // From here WinAmount comes from the server, not from the animated multiplier.
      Model.Set("KfToWinAmount", false);
      
      MiniAppsGameClient.Instance.Request(
          new PSplitPilotGameRequest{
            Take = new PSplitPilotTake{
              Place = (uint)PlayerIndex
            }
          }, null, (uint)PlayerIndex
      )
          .ObserveOnMainThread()
          .Subscribe(response =>
              {
                ServerToClient.Upd_Balance(response.Balances[PlayerIndex - 1], false);
                
                if (response.SplitPilot.State?.Bet != null)
                {
                  Model.Set("WinAmount", response.SplitPilot.State.Bet.Win);
                  Model.Set("KfValue", response.SplitPilot.State.Bet.Kf);
                 
                  // The panel shows the final multiplier with an infinite duration.
                  Model.EventManager.Invoke("UI_ShowKFPanel", Model.Get("KfValue", 0uL), float.PositiveInfinity);
                } else
                {
                  Log.Error($"No bet info is received after take!");
                }

                Parent.Change("Take");
              },
              OnServerRequestError);
    }
  }
}
