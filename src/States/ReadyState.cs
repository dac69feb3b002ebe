/*
 * Resets the UI for a new round and hands control straight to "BetAwait" within Enter.
 * "RestartGame" resets the shake, hides the multiplier and clears the win animations.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;


namespace SolreTec.Cappadocia.States
{
  public class ReadyState : FSMScopeState
  {
    public override string StateName => "Ready";

    protected override bool CanLeaveToLobbyOnStart => true;

    public ReadyState(int playerIndex, IBinderScope scope) : base(playerIndex, scope)
    {
      AddEnter(Enter);
    }

    public void Enter()
    {
      Model.EventManager.Invoke("UI_ShowStartTooltip");

      Model.Set("IsReady", true);
      Model.EventManager.Invoke("LoadScreenOut");

      Model.EventManager.Invoke("UI_HideKFPanel");
      Model.EventManager.Invoke("UI_HideWinSum");

      Model.EventManager.Invoke("RestartGame");
      Model.Set("PlayerUIState", PlayerUIStates.None);

      Parent.Change("BetAwait");
    }
  }
}
