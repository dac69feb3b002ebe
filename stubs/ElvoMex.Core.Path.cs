// Stand-in for org.ElvoMex.Core's paths: timed sequences of actions, waits and eases, advanced by the
// player loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.ElvoMex.Core.Path
{
  /// <summary>
  /// A sequence of steps that runs from its creation; a loop starts over after its last step.
  /// </summary>
  public class CPath
  {
    private static readonly List<CPath> running = new List<CPath>();

    private readonly List<(float duration, Action<float> apply)> steps = new List<(float, Action<float>)>();
    private readonly bool loop;
    private int index;
    private float elapsed;
    private bool stopped;
    private Action onEnd;
    private bool onEndAlsoOnStopPath;

    private CPath(bool loop)
    {
      this.loop = loop;
      running.Add(this);
    }

    public static CPath Create() => new CPath(false);

    public static CPath CreateLoop() => new CPath(true);

    /// <summary>
    /// Adds a step that gets its progress, 0 to 1, every frame until its duration has passed.
    /// </summary>
    internal CPath Add(float duration, Action<float> apply)
    {
      steps.Add((duration, apply));
      return this;
    }

    public CPath Action(Action action) => Add(0, _ => action());

    public CPath Wait(float seconds) => Add(seconds, null);

    public CPath Stop(Action onEnd, bool alsoOnStopPath)
    {
      this.onEnd = onEnd;
      onEndAlsoOnStopPath = alsoOnStopPath;
      return this;
    }

    public void StopPath()
    {
      if (stopped) return;
      stopped = true;
      running.Remove(this);
      if (onEndAlsoOnStopPath) onEnd?.Invoke();
    }

    internal static void Advance(float deltaTime)
    {
      foreach (var path in running.ToList()) path.Step(deltaTime);
    }

    private void Step(float deltaTime)
    {
      elapsed += deltaTime;
      while (!stopped)
      {
        if (index == steps.Count)
        {
          if (!loop || steps.Count == 0)
          {
            stopped = true;
            running.Remove(this);
            onEnd?.Invoke();
            return;
          }
          index = 0;
        }

        var (duration, apply) = steps[index];
        apply?.Invoke(duration > 0 ? Math.Min(elapsed / duration, 1) : 1);
        if (elapsed < duration) return;
        elapsed -= duration;
        index++;
      }
    }
  }

  /// <summary>
  /// Eased steps: apply gets from..to over the duration, and `to` exactly at the end.
  /// </summary>
  public static class EasingPath
  {
    private static CPath Ease(CPath path, float duration, float from, float to, Action<float> apply,
      Func<float, float> easing) =>
      path.Add(duration, t => apply(t >= 1 ? to : from + (to - from) * easing(t)));

    public static CPath EasingLinear(this CPath path, float duration, float from, float to, Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => t);

    public static CPath EasingQuadEaseInOut(this CPath path, float duration, float from, float to,
      Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => t < 0.5f ? 2 * t * t : 1 - MathF.Pow(2 - 2 * t, 2) / 2);

    public static CPath EasingCubicEaseIn(this CPath path, float duration, float from, float to,
      Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => t * t * t);

    // Not an extension method: StartShake calls it by its simple name through `using static`.
    public static CPath EasingCubicEaseInOut(CPath path, float duration, float from, float to, Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => t < 0.5f ? 4 * t * t * t : 1 - MathF.Pow(2 - 2 * t, 3) / 2);

    public static CPath EasingCircEaseIn(this CPath path, float duration, float from, float to,
      Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => 1 - MathF.Sqrt(1 - t * t));

    public static CPath EasingCircEaseOut(this CPath path, float duration, float from, float to,
      Action<float> apply) =>
      Ease(path, duration, from, to, apply, t => MathF.Sqrt(1 - (t - 1) * (t - 1)));
  }
}
