/*
 * Builds and drives the per-player state machine for this game. On Start it takes the
 * BinderScopeExt from a parent, disposes any FSM that scope already holds and installs a new one
 * with nine states, each given the same player index and scope. It then starts in "Init", and
 * Update advances the machine every frame. Server pushes for this player arrive through a model
 * event and are forwarded to ServerToClient as pilot state updates.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Settings;
using SolreTec.Cappadocia.States;
using SolreTec.CommonStates;
using ZalmeNo.Internal.Proto.CubeGames;
using UnityEngine;
using Model = org.ElvoMex.Core.Settings.Model;

namespace SolreTec.Cappadocia
{
  public class CappadociaFSM : MonoBehaviour
  {
    [NonSerialized] private BinderScopeExt m_scope;
    /// <summary>
    /// Looks up the parent scope once and caches it in m_scope.
    /// </summary>
    private BinderScopeExt scope => m_scope ? m_scope : (m_scope = GetComponentInParent<BinderScopeExt>());

    private void Start()
    {
      if (scope == null) throw new ArgumentNullException($"Scope for FSM of {gameObject.name} is not found!");

      // When the object has a Canvas, it is rendered through the first Camera found under the
      // parent, inactive ones included.
      if (gameObject.TryGetComponent(out Canvas canvas))
      {
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = transform.parent.GetComponentInChildren<Camera>(true);
      }

      // Disposes a machine left on the shared scope before replacing it, so only one FSM runs per
      // scope.
      scope.Fsm?.Dispose();
      scope.Fsm = new FSM();
      scope.Fsm.Add(new InitState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new ReadyState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new BetAwaitState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new FlyState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new TakeAwaitState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new TakeState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new FailState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new ToLobbyState(scope.PlayerIndex, scope));
      scope.Fsm.Add(new OnErrorState(scope.PlayerIndex, scope));

      // The event name carries the player index, so each player's FSM only receives its own
      // responses.
      Model.EventManager.Bind<PClientResponse>($"OnP{scope.PlayerIndex}SplitPilotResponseChanged", OnNewResponse);
      scope.Fsm.Start("Init");

      Log.Info($"Start {GetType().Name} on player {scope.PlayerIndex}");
    }

    private void OnDestroy()
    {
      Model.EventManager.UnBind<PClientResponse>($"OnP{scope.PlayerIndex}SplitPilotResponseChanged", OnNewResponse);
    }

    private void OnNewResponse(PClientResponse res)
    {
      ServerToClient.Upd_PilotState(scope.PlayerIndex, res);
    }

    private void Update()
    {
      scope.Fsm.DoUpdate(Time.deltaTime);
    }
  }
}
