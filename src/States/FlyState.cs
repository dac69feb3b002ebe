/*
 * Flight phase: shows flight UI, turns on win tracking from the multiplier and starts the flight.
 * Releasing the first button moves to "TakeAwait" to cash out, while a "SendFlyFail" event moves
 * to "Fail".
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common.Device;

namespace SolreTec.Cappadocia.States
{
  public class FlyState : FSMScopeState
  {
    public override string StateName => "Fly";

    public FlyState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
      this.Bind<ECustomInputCode, EButtonMode>("OnPlayerInputEvent", InputReceived);
      Bind("SendFlyFail", OnFlyOut);
    }

    public void Enter()
    {
      Model.EventManager.Invoke("UI_HideAllTooltips");
      // Lets ViewWinSetter recompute WinAmount from the displayed multiplier during flight.
      Model.Set("KfToWinAmount", true);
      Model.EventManager.Invoke("StartFly");
    }

    void InputReceived(ECustomInputCode input, EButtonMode mode)
    {
      // Leaving to the lobby is refused here; only a message is shown.
      if (input == ECustomInputCode.DoubleButton && mode == EButtonMode.Down)
      {
        Model.EventManager.Invoke("UI_CantLeaveToLobby");
      }

      if (input == ECustomInputCode.FirstButton && mode == EButtonMode.Up)
      {
        Parent.Change("TakeAwait");
      }
    }

    public void OnFlyOut() => Parent.Change("Fail");
  }
}
