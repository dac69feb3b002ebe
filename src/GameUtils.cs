namespace SolreTec.Cappadocia
{
  /// <summary>
  /// Formatting shared by the views.
  /// </summary>
  public static class GameUtils
  {
    /// <summary>
    /// Amounts are kept in hundredths: 1250 becomes "12.50".
    /// </summary>
    public static string FormatValue(ulong value) => $"{value / 100}.{value % 100:00}";
  }
}
