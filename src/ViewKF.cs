/*
 * Animates the multiplier text. The multiplier is stored in hundredths (100 = 1.00x). On each
 * multiplier change it eases from the shown value to the new one over one tick interval and writes
 * each step to the model key "KfView". "StartFly" resets and shows it, and "RestartGame" hides it.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using TMPro;
using UnityEngine;

namespace SolreTec.Cappadocia
{
  public class ViewKF : Binder
  {
    public TMP_Text TargetText;

    /// <summary>
    /// Monospace width as a fraction of font size; font size 40 gives 23.
    /// </summary>
    private const float _mSpaceRate = 0.575f;
    private float _tickTime = 0;

    private ulong _currentTargetValue = 100; //для слежки
    private ulong _currentValue = 100;

    private bool active;

    /// <summary>
    /// Setting this also writes "KfView", which ViewWinSetter uses to compute the win.
    /// </summary>
    private ulong CurrentValue
    {
      get => _currentValue;
      set
      {
        _currentValue = value;
        Model.Set("KfView", value);
      }
    }

    protected override void BindOnStart()
    {
      AutoBind("StartFly", Activate);
      AutoBind("RestartGame", Deactivate);

      AutoBind("OnTickIntervalChanged", TickSpeedChanged);
      AutoBind("OnKfValueChanged", OnTick);
    }

    public void Activate()
    {
      active = true;
      SetViewText(100);
      _currentTargetValue = 100;
      // Writes the field directly, so "KfView" is not updated here.
      _currentValue = 100;
      Show();
    }

    public void Deactivate()
    {
      active = false;

      Hide();
    }

    public void TickSpeedChanged()
    {
      // TickInterval is in milliseconds: 200 gives 0.2 s per easing.
      _tickTime = Model.Get("TickInterval", 0uL) * 0.001f;
    }

    private void OnTick()
    {
      var targetValue = Model.Get("KfValue", 100uL);
      // Repeated notifications with the same target start no new easing.
      if (_currentTargetValue == targetValue) return;

      _currentTargetValue = targetValue;
      double fromValue = CurrentValue;

      Path = EasingPath.EasingLinear(CPath.Create(), _tickTime, 0, 1, (f) =>
        {
          var interpolated = fromValue + (targetValue - fromValue) * f;
          // Clamped to at least 100, so the text never drops below 1.00x.
          CurrentValue = Convert.ToUInt64(Math.Max(interpolated, 100));

          SetViewText(CurrentValue);
        })
        .Stop(() =>
        {
          CurrentValue = targetValue;
          SetViewText(CurrentValue);
        }, false);
    }

    public void SetViewText(ulong value)
    {
      // Value 250 formats as "02.50" followed by a smaller "x"; the digits on each side of the
      // point are wrapped in monospace tags so they keep a fixed width.
      var str = $"{value * 0.01:00.00}<size=75>x</size>";
      str = str.Replace(".", $"</mspace>.<mspace={TargetText.fontSize * _mSpaceRate}>");
      str = $"<mspace={TargetText.fontSize * _mSpaceRate}>{str}</mspace>";

      TargetText.text = str;
    }

    private void Hide() => TargetText.enabled = false;
    private void Show() => TargetText.enabled = true;
  }
}
