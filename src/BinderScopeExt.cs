using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using UnityEngine;

namespace SolreTec.Cappadocia
{
  /// <summary>
  /// One player seat: its index, its state machine and the model its states and views share.
  /// </summary>
  public class BinderScopeExt : MonoBehaviour, IBinderScope
  {
    public int PlayerIndex;

    [NonSerialized] public FSM Fsm;

    public Model Model { get; } = new Model();

    private void Start()
    {
      // The bet buttons only move the index; the bet itself follows from the server's list.
      Model.EventManager.Bind("OnBetArrayIndexChanged", () => ServerToClient.CheckAndSetValidBet(PlayerIndex));
    }
  }
}
