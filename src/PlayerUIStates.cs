namespace SolreTec.Cappadocia
{
  /// <summary>
  /// What the seat's UI shows of the round: nothing yet, the flight, a win or a loss.
  /// </summary>
  public enum PlayerUIStates
  {
    None,
    InGame,
    Win,
    Lose
  }
}
