/*
 * Win phase: sets the win UI and fires "TakeMoney", which starts WinAnimations, then returns to
 * "Ready" after 5 s.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;


namespace SolreTec.Cappadocia.States
{
  public class TakeState : FSMScopeState
  {
    public override string StateName => "Take";

    protected override bool CanLeaveToLobbyOnStart => true;

    public TakeState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
      AddOne(ToNext, 5f);
    }

    public void Enter()
    {
      Model.Set("PlayerUIState", PlayerUIStates.Win);
      Model.EventManager.Invoke("TakeMoney");
      Model.EventManager.Invoke("UI_HideAllTooltips");
    }

    private void ToNext()
    {
      Parent.Change("Ready");
    }
  }
}
