/*
 * Drives one seat through betting, flight, cash-out, loss and lobby exits in xunit tests. Each
 * test gets a fresh seat bound to a seeded server whose rounds advance only when the test calls
 * Tick. Unity frames are stepped by hand in 0.1 s slices, so every press or tick is followed by
 * enough frames for the seat's state machine and views to catch up. Watch records bound event
 * names in firing order, so assertions check both which events fired and their sequence.
 */
using System;
using System.Collections.Generic;
using SolreTec.Cappadocia;
using SolreTec.Common.Device;
using SolreTec.MiniAppsCommon.Client;
using SolreTec.MiniAppsCommon.Server;
using TMPro;
using UnityEngine;
using Xunit;
using ZalmeNo.Internal.Proto.CubeGames;
using static SolreTec.Common.Device.ECustomInputCode;

/// <summary>
/// The jobs of one seat, built by the start's scene builder against a seeded server that the test ticks.
/// </summary>
public class SeatTests : IDisposable
{
  // Seed 0: the first round crashes at 3.55x.
  private readonly SplitPilotServer server = new SplitPilotServer(1, 1000, new ulong[] {100, 200, 5000}, 0);
  private readonly List<string> events = new List<string>();
  private BinderScopeExt seat;

  public SeatTests()
  {
    // Installs a client over this test's server before the seat is built.
    MiniAppsGameClient.Instance = new MiniAppsGameClient(server);
    seat = Program.BuildSeat(1);
  }

  public void Dispose()
  {
    Run(1);
    UnityEngine.Object.Destroy(seat.gameObject);
  }

  private string State => seat.Fsm.Current.StateName;
  private string Cash => seat.GetComponentInChildren<ViewCashValue>(true).TargetText.text;

  private static void Run(float seconds)
  {
    // Steps frames in 0.1 s slices until the accumulated time reaches the requested span.
    for (var t = 0f; t < seconds; t += 0.1f) MonoBehaviour.Frame(0.1f);
  }

  private void Press(ECustomInputCode code)
  {
    Program.Press(seat, code);
    Run(0.2f);
  }

  private void Watch(params string[] names)
  {
    foreach (var name in names) seat.Model.EventManager.Bind(name, () => events.Add(name));
  }

  private void Tick(int times)
  {
    // Server rounds move only here; the half second of frames afterwards lets the seat pick up the
    // new round state.
    for (var i = 0; i < times; i++) server.Tick();
    Run(0.5f);
  }

  [Fact]
  public void SeatStartsWithServerBalanceAndBet()
  {
    Run(1);
    Assert.Equal("BetAwait", State);
    Assert.Equal(1000uL, seat.Model.Get<ulong>("BalanceValue"));
    Assert.Equal(100uL, seat.Model.Get<ulong>("BetValue"));
    Assert.Equal("1.00", Cash);
  }

  [Fact]
  public void BetButtonsMoveRoundTheServerList()
  {
    Run(1);
    var seen = new List<ulong>();
    // Starting at 100 in the list {100, 200, 5000}, SecondButton and ScrollMoveUp step forward and
    // ScrollMoveDown steps back, wrapping at both ends: 200, 5000, wrap to 100, wrap back to 5000,
    // then 200.
    foreach (var code in new[] {SecondButton, ScrollMoveUp, ScrollMoveUp, ScrollMoveDown, ScrollMoveDown})
    {
      Press(code);
      seen.Add(seat.Model.Get<ulong>("BetValue"));
    }
    Assert.Equal(new ulong[] {200, 5000, 100, 5000, 200}, seen);
  }

  [Fact]
  public void BetStartsFlightOnlyWithinBalance()
  {
    Watch("UI_InsufficientBalance");
    Run(1);
    // Stepping down from 100 wraps to 5000, which exceeds the 1000 balance.
    Press(ScrollMoveDown);
    Press(FirstButton);
    Assert.Equal(new[] {"UI_InsufficientBalance"}, events);
    Assert.Equal("BetAwait", State);
    Assert.Equal(1000uL, seat.Model.Get<ulong>("BalanceValue"));

    Press(ScrollMoveUp);
    Press(FirstButton);
    Assert.Equal("Fly", State);
    // The 100 bet is taken from the balance when the flight starts: 1000 − 100 = 900.
    Assert.Equal(900uL, seat.Model.Get<ulong>("BalanceValue"));
  }

  [Fact]
  public void FlightShowsMultiplierAndWin()
  {
    Run(1);
    Press(SecondButton);
    Press(FirstButton);
    Tick(3);
    var kf = seat.GetComponentInChildren<ViewKF>(true).TargetText;
    Assert.Matches(@"^<mspace=[\d.]+>01</mspace>\.<mspace=[\d.]+>09<size=75>x</size></mspace>$", kf.text);
    // With a 200 bet, three ticks reach 1.09x, so the win is 200 × 1.09 = 218, which the cash view
    // shows in hundredths as 2.18.
    Assert.Equal(218uL, seat.Model.Get<ulong>("WinAmount"));
    Assert.Equal("2.18", Cash);
  }

  [Fact]
  public void TakePaysServerWinThenReturnsToBet()
  {
    ulong shown = 0;
    seat.Model.EventManager.Bind<ulong>("UI_ShowWinSum", sum => shown = sum);
    Run(1);
    Press(FirstButton);
    Tick(3);
    Press(FirstButton);
    Assert.Equal("Take", State);
    // A 100 bet at 1.09x pays 109 back onto the 900 left after betting, giving 1009.
    Assert.Equal(1009uL, seat.Model.Get<ulong>("BalanceValue"));
    Run(2.5f);
    Assert.Equal(109uL, shown);
    Run(3);
    Assert.Equal("BetAwait", State);
  }

  [Fact]
  public void FlyOutLosesThenResets()
  {
    Watch("GameLost");
    Run(1);
    Press(FirstButton);
    // Ticks until the seeded round crashes at 3.55x, with 100 ticks as the upper bound.
    for (var i = 0; i < 100 && State == "Fly"; i++) Tick(1);
    Assert.Equal("Fail", State);
    Assert.Equal(new[] {"GameLost"}, events);
    Run(3.5f);
    Assert.Equal("BetAwait", State);
    // The multiplier resets to 100, which is 1.00x in hundredths.
    Assert.Equal(100uL, seat.Model.Get<ulong>("KfValue"));
    Assert.Equal("1.00", Cash);
  }

  [Fact]
  public void DoubleButtonLeavesToLobbyExceptInFlight()
  {
    Watch("UI_CantLeaveToLobby", "ToLobby");
    Run(1);
    Press(FirstButton);
    Press(DoubleButton);
    Assert.Equal("Fly", State);
    Press(FirstButton);
    Run(5.5f);
    Press(DoubleButton);
    Assert.Equal("ToLobby", State);
    Assert.Equal(new[] {"UI_CantLeaveToLobby", "ToLobby"}, events);
  }

  [Fact]
  public void DisabledGameGoesToLobbyAtInit()
  {
    seat.Model.Set("SplitPilotOff", true);
    Run(1);
    Assert.Equal("ToLobby", State);
  }

  [Fact]
  public void RefusedBetShowsErrorThenLobby()
  {
    Watch("UI_ShowError");
    Run(1);
    // 300 is not in the server's bet list, so the bet is refused.
    seat.Model.Set("BetValue", 300uL);
    Press(FirstButton);
    Assert.Equal("OnError", State);
    Assert.Equal(new[] {"UI_ShowError"}, events);
    Run(3);
    Assert.Equal("ToLobby", State);
  }

  [Fact]
  public void RestartWaitsInInitUntilRunningRoundEnds()
  {
    Run(1);
    Press(FirstButton);
    Run(1);
    UnityEngine.Object.Destroy(seat.gameObject);
    seat = Program.BuildSeat(1);
    Run(3);
    Assert.Equal("Init", State);

    // Cashing out place 1 directly on the server ends the round the destroyed seat left running,
    // which releases the new seat from Init.
    server.Handle(new PSplitPilotGameRequest {Take = new PSplitPilotTake {Place = 1}}, 1);
    Run(2);
    Assert.Equal("BetAwait", State);
  }

  [Fact]
  public void PanelShakesUntilFlightStarts()
  {
    Run(1.5f);
    var panel = (RectTransform) seat.GetComponentInChildren<StartShake>(true).transform;
    Assert.NotEqual(Vector3.zero, panel.anchoredPosition);
    Press(FirstButton);
    Run(1);
    Assert.Equal(Vector3.zero, panel.anchoredPosition);
  }
}
