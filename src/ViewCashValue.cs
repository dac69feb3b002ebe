/*
 * Shows the win amount, but never less than the current bet: with bet 500 and win 0 it shows 500.
 */
using System;
using org.ElvoMex.Core;
using TMPro;

namespace SolreTec.Cappadocia
{
  public class ViewCashValue : Binder
  {
    public TMP_Text TargetText;

    protected override void BindOnStart()
    {
      this.AutoBind<ulong>("OnWinAmountChanged", OnValueChanged);
      AutoBind("StartFly", OnFlyStart);
      // Called once at start and again at flight start so the text shows the bet before any win
      // update.
      OnValueChanged(Model.Get("BetValue", 0uL));
    }

    private void OnFlyStart()
    {
      OnValueChanged(Model.Get("BetValue", 0uL));
    }

    public void OnValueChanged(ulong newVal)
    {
      newVal = Math.Max(newVal, Model.Get("BetValue", 0uL));
      TargetText.text = GameUtils.FormatValue(newVal);
    }
  }
}
