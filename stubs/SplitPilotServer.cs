// Stand-in for the game's server: balances, the bet list and one round a place, each climbing from
// 1.00x until a random crash point or a take.
using System;
using System.Linq;
using System.Threading;
using ZalmeNo.Internal.Proto.CubeGames;
using static ZalmeNo.Internal.Proto.CubeGames.PSplitPilotState.Types;

namespace SolreTec.MiniAppsCommon.Server
{
  /// <summary>
  /// Answers Info, Bet and Take for places 1..N; Tick, from its timer or a test, moves every round on.
  /// </summary>
  public class SplitPilotServer
  {
    private class Round
    {
      public ulong Bet;
      public ulong Kf = 100;
      public ulong Crash;
    }

    private readonly object gate = new object();
    private readonly ulong[] balances;
    private readonly ulong[] bets;
    private readonly Round[] rounds;
    private readonly Random random;
    private Timer timer;

    private const ulong TickInterval = 250;

    /// <summary>
    /// Raised with the place and its push on every tick of a running round.
    /// </summary>
    public event Action<uint, PClientResponse> Pushed;

    public SplitPilotServer(int places, ulong balance, ulong[] bets, int seed)
    {
      balances = Enumerable.Repeat(balance, places).ToArray();
      this.bets = bets;
      rounds = new Round[places];
      random = new Random(seed);
    }

    public void StartTimer() => timer = new Timer(_ => Tick(), null, (int) TickInterval, (int) TickInterval);

    public PClientResponse Handle(PSplitPilotGameRequest request, uint place)
    {
      lock (gate)
      {
        switch (request.RequestCase)
        {
          case PSplitPilotGameRequest.RequestOneofCase.Info:
            var info = new PSplitPilotInfo();
            info.Bets.AddRange(bets);
            var running = rounds[place - 1] != null;
            return Answer(info, new PSplitPilotState
              {GameState = running ? EGameState.Fly : EGameState.Unknown, TickInterval = TickInterval});
          case PSplitPilotGameRequest.RequestOneofCase.Bet:
            return Bet(request.Bet);
          case PSplitPilotGameRequest.RequestOneofCase.Take:
            return Take(request.Take.Place);
          default:
            throw new InvalidOperationException("Empty request");
        }
      }
    }

    private PClientResponse Bet(PSplitPilotBet bet)
    {
      var i = bet.Place - 1;
      if (rounds[i] != null) throw new InvalidOperationException("A round is running");
      if (!bets.Contains(bet.Bet)) throw new InvalidOperationException($"Bet {bet.Bet} is not allowed");
      if (bet.Bet > balances[i]) throw new InvalidOperationException("Insufficient balance");

      balances[i] -= bet.Bet;
      // Crash points fall off like 1/x: 1.00x to 100.00x, most rounds ending early.
      rounds[i] = new Round {Bet = bet.Bet, Crash = (ulong) (100 / (1 - random.NextDouble() * 0.99))};
      return Answer(null, new PSplitPilotState {GameState = EGameState.Fly, Kf = 100, TickInterval = TickInterval});
    }

    private PClientResponse Take(uint place)
    {
      var round = rounds[place - 1] ?? throw new InvalidOperationException("No round to take");
      var win = round.Bet * round.Kf / 100;
      balances[place - 1] += win;
      rounds[place - 1] = null;
      return Answer(null, new PSplitPilotState
        {Bet = new PSplitPilotBet {Place = place, Bet = round.Bet, Win = win, Kf = round.Kf}});
    }

    /// <summary>
    /// Each running round climbs a few percent; at or past its crash point it ends with a Fail push.
    /// </summary>
    public void Tick()
    {
      lock (gate)
      {
        for (var i = 0; i < rounds.Length; i++)
        {
          var round = rounds[i];
          if (round == null) continue;
          round.Kf += Math.Max(1, round.Kf * 3 / 100);
          var failed = round.Kf >= round.Crash;
          if (failed)
          {
            round.Kf = round.Crash;
            rounds[i] = null;
          }
          var push = new PClientResponse {SplitPilot = new PSplitPilotResponse {State = new PSplitPilotState
            {GameState = failed ? EGameState.Fail : EGameState.Fly, Kf = round.Kf, TickInterval = TickInterval}}};
          Pushed?.Invoke((uint) i + 1, push);
        }
      }
    }

    private PClientResponse Answer(PSplitPilotInfo info, PSplitPilotState state)
    {
      var response = new PClientResponse {SplitPilot = new PSplitPilotResponse {Info = info, State = state}};
      response.Balances.AddRange(balances.Select((amount, i) => new PBalance {Place = (uint) i + 1, Amount = amount}));
      return response;
    }
  }
}
