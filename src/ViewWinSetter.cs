/*
 * While "KfToWinAmount" is on (default true), recomputes WinAmount from the bet and the displayed
 * multiplier: bet 500 at KfView 250 gives 1250.
 */
using System;
using org.ElvoMex.Core;

namespace SolreTec.Cappadocia
{
  public class ViewWinSetter : Binder
  {
    private bool updating;

    protected override void BindOnStart()
    {
      AutoBind("OnKfViewChanged", OnKfChanged);
    }

    public void OnKfChanged()
    {
      if (!Model.GetBool("KfToWinAmount", true)) return;
      Model.Set("WinAmount", Convert.ToUInt64(Model.Get<ulong>("BetValue", 0) * Model.Get<ulong>("KfView", 0) * 0.01));
    }
  }
}
