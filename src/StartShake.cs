/*
 * Moves a RectTransform in a slow sideways sway while the game waits to start, and brings it back
 * to the origin when flight starts. Both handlers share the Path slot and stop the current path
 * before building a new one, so the two motions never drive anchoredPosition at the same time.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using static org.ElvoMex.Core.Path.EasingPath;

namespace SolreTec.Cappadocia
{
  public class StartShake : Binder
  {
    private RectTransform rectTr;
    private Vector3 nextPos;
    private Vector3 startPos;

    public float ShakeMax = 3;
    public float Duration = 2;

    protected override void BindOnStart()
    {
      rectTr = GetComponent<RectTransform>();
      AutoBind("RestartGame", OnRestart);
      AutoBind("StartFly", OnStart);
    }

    public void OnRestart()
    {
      Path?.StopPath();
      
      #region Start Shake Path

      // Each leg records the current position inside an Action, so it starts where the previous
      // leg ended; the target x is ShakeMax and y is random within half of it (ShakeMax 3 gives y
      // in -1.5..1.5).
      var shakePath = CPath.CreateLoop().Action(() =>
      {
        startPos = rectTr.anchoredPosition;
        nextPos = new Vector3(ShakeMax, UnityEngine.Random.Range(-ShakeMax * 0.5f, ShakeMax * 0.5f), 0);
      });
      shakePath = shakePath.EasingQuadEaseInOut(Duration, 0, 1, (t) =>
      {
        rectTr.anchoredPosition = Vector3.Lerp(startPos, nextPos, t);
      });

      #endregion
      #region Left Shake

      shakePath = shakePath.Action(() =>
      {
        startPos = rectTr.anchoredPosition;
        // Mirror leg towards x = -ShakeMax.
        nextPos = new Vector3(-ShakeMax, UnityEngine.Random.Range(-ShakeMax * 0.5f, ShakeMax * 0.5f));
      });
      Path = shakePath.EasingQuadEaseInOut(Duration, 0, 1, (t) =>
      {
        rectTr.anchoredPosition = Vector3.Lerp(startPos, nextPos, t);
      });

      #endregion
    }

    public void OnStart()
    {
      Path?.StopPath();
      // Eases from the current position to zero over 0.5 s.
      startPos = rectTr.anchoredPosition;
      Path = EasingCubicEaseInOut(CPath.Create(), 0.5f, 0, 1, (t) =>
      {
        rectTr.anchoredPosition = Vector3.Lerp(startPos, Vector3.zero, t);
      });
    }
  }
}
