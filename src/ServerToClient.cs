/*
 * Copies server answers into the model of the seat whose PlayerIndex matches, and keeps the bet
 * index and bet value consistent with the server's bet list.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.CubeGames;
using Object = UnityEngine.Object;

namespace SolreTec.Cappadocia
{
  /// <summary>
  /// Writes the server's answers into the model of the seat they belong to.
  /// </summary>
  public static class ServerToClient
  {
    /// <summary>
    /// First throws when no seat has that index.
    /// </summary>
    private static Model SeatModel(int index) =>
      Object.FindObjectsOfType<BinderScopeExt>().First(seat => seat.PlayerIndex == index).Model;

    public static void Upd_Balance(PBalance balance, bool instant)
    {
      SeatModel((int) balance.Place).Set("BalanceValue", balance.Amount);
    }

    public static void Upd_BetArr(int index, IList<ulong> bets)
    {
      SeatModel(index).Set("BetArray", bets);
    }

    /// <summary>
    /// Brings BetArrayIndex round into the bet list and sets the bet it points at.
    /// </summary>
    public static void CheckAndSetValidBet(int index)
    {
      var model = SeatModel(index);
      var bets = model.Get<IList<ulong>>("BetArray");
      var betIndex = model.Get<int>("BetArrayIndex");
      // Wraps the index around. For example, with 5 bets an index of 5 becomes 0 and -1 becomes 4.
      // BetArray must already be set and not empty.
      var valid = betIndex >= bets.Count ? 0 : betIndex < 0 ? bets.Count - 1 : betIndex;
      // Setting the index raises OnBetArrayIndexChanged, which calls this method again. That
      // second call finds the index valid, so the recursion stops after one level.
      if (valid != betIndex) model.Set("BetArrayIndex", valid);
      model.Set("BetValue", bets[valid]);
    }

    public static void Upd_PilotState(int index, PClientResponse response)
    {
      var state = response.SplitPilot?.State;
      if (state == null) return;

      var model = SeatModel(index);
      // The key carries the seat number, for example "P1State".
      model.Set($"P{index}State", state);
      model.Set("TickInterval", state.TickInterval);
      model.Set("KfValue", state.Kf);
      // SendFlyFail is raised after the model holds the final KF.
      if (state.GameState == PSplitPilotState.Types.EGameState.Fail) model.EventManager.Invoke("SendFlyFail");
    }
  }
}
