/*
 * Plays the win sequence on "TakeMoney" and clears it on "RestartGame". A flag showing the win and
 * a badge showing the multiplier each fly from a source to an end point over 0.6 s and pop from
 * scale 1 to 1.2 and back. A glow fades in over 1 s and holds for 1 s; at the 2 s mark both badges
 * are shrunk to zero, the win sum panel is shown, the glow is cleared and coins burst. The flag
 * sequence takes 1.6 s and the multiplier one 1.2 s, so both are finished before the 2 s step
 * stops them.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

namespace SolreTec.Cappadocia
{
  public class WinAnimations : Binder
  {
    [Header("Flag")]
    public RectTransform FlagSource;
    public Transform FlagScaleObj;
    public RectTransform FlagEndPoint;
    public TMP_Text FlagWinText;
    /// <summary>
    /// Separate paths from the inherited Path let the badges and the glow run at once.
    /// </summary>
    private CPath flagPath;

    [Header("KF")]
    public RectTransform KFSource;
    public Transform KFScaleObj;
    public RectTransform KFEndPoint;
    public ViewKF KFText;
    private CPath kfPath;

    [Header("General")]
    public ParticleSystem CoinPoof;

    public CanvasGroup GlowAlpha;

    protected override void BindOnStart()
    {
      AutoBind("TakeMoney", Animate);
      AutoBind("RestartGame", Disable);
    }

    public void Disable()
    {
      // Stops every running path and particle effect and hides both badges, so a new round starts
      // from a blank state.
      CoinPoof.Stop(true);
      Path?.StopPath();
      flagPath?.StopPath();
      kfPath?.StopPath();
      GlowAlpha.alpha = 0;
      FlagScaleObj.parent.gameObject.SetActive(false);
      KFScaleObj.parent.gameObject.SetActive(false);
    }

    public void Animate()
    {
      AnimateFlag();
      AnimateKF();

      Path = EasingPath.EasingCircEaseIn(CPath.Create(), 1, 0, 1, (f) => { GlowAlpha.alpha = f; })
        .Wait(1f)
        .Action(() =>
        {
          // Stops the badge paths before zeroing their scale so no remaining pop step can grow
          // them again.
          flagPath?.StopPath();
          kfPath?.StopPath();
          FlagScaleObj.localScale = Vector3.zero;
          KFScaleObj.localScale = Vector3.zero;

          Model.EventManager.Invoke("UI_ShowWinSum", Model.Get("WinAmount", 0uL), float.PositiveInfinity, 1f);

          GlowAlpha.alpha = 0;
          CoinPoof.Play(true);
        });
    }

    private void AnimateFlag()
    {
      FlagScaleObj.parent.gameObject.SetActive(true);
      flagPath?.StopPath();

      FlagWinText.text = GameUtils.FormatValue(Model.Get("WinAmount", 0uL));

      var startPos = FlagSource.position;
      // The flag moves its parent, while the multiplier badge below moves the scale object itself.
      FlagScaleObj.parent.position = startPos;
      FlagScaleObj.localScale = Vector3.one;

      flagPath = EasingPath.EasingCubicEaseIn(CreateNewPath(false), 0.6f, 0, 1, (t) =>
        {
          FlagScaleObj.parent.position = Vector3.Lerp(startPos, FlagEndPoint.position, t);
        })
        .Wait(0.4f)
        .EasingCircEaseIn(0.3f, 1, 1.2f, (s) => { FlagScaleObj.localScale = new Vector3(s, s, s); })
        .EasingCircEaseOut(0.3f, 1.2f, 1, (s) => { FlagScaleObj.localScale = new Vector3(s, s, s); });
    }

    private void AnimateKF()
    {
      KFScaleObj.parent.gameObject.SetActive(true);
      kfPath?.StopPath();

      // Shows the server multiplier through ViewKF's formatting without starting its easing.
      KFText.SetViewText(Model.Get("KfValue", 0uL));

      var startPos = KFSource.position;
      KFScaleObj.position = startPos;
      KFScaleObj.localScale = Vector3.one;

      kfPath = EasingPath.EasingCubicEaseIn(CreateNewPath(false), 0.6f, 0, 1, (t) =>
        {
          KFScaleObj.position = Vector3.Lerp(startPos, KFEndPoint.position, t);
        })
        .EasingCircEaseIn(0.3f, 1, 1.2f, (s) => { KFScaleObj.localScale = new Vector3(s, s, s); })
        .EasingCircEaseOut(0.3f, 1.2f, 1, (s) => { KFScaleObj.localScale = new Vector3(s, s, s); });
    }
  }
}
