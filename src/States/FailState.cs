/*
 * Shows the loss, then after 3 s resets the win to 0 and the multiplier to 100 (1.00x) and returns
 * to "Ready".
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;

namespace SolreTec.Cappadocia.States
{
  public class FailState : FSMScopeState
  {
    public override string StateName => "Fail";

    protected override bool CanLeaveToLobbyOnStart => true;

    public FailState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
      AddOne(ToNext, 3f);
    }

    public void Enter()
    {
      Model.Set("PlayerUIState", PlayerUIStates.Lose);
      Model.EventManager.Invoke("EndFly");
      Model.EventManager.Invoke("GameLost");
    }

    private void ToNext()
    {
      Model.Set("WinAmount", 0uL);
      Model.Set("KfValue", 100uL);
      Parent.Change("Ready");
    }
  }
}
