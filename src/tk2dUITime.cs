/*
 * Keeps a UI time step that ignores Time.timeScale: Init sets the real-time baseline and the
 * maximum delta, and each Update call then recomputes deltaTime against that baseline.
 */
using UnityEngine;

public static class tk2dUITime
{
    private static double lastRealTime;
    /// <summary>
    /// Starts at one sixtieth of a second until Init or Update replaces it.
    /// </summary>
    private static float _deltaTime = 0.016666668f;
    public static float deltaTime
    {
        get
        {
            return tk2dUITime._deltaTime;
        }
    }

    public static void Init()
    {
        tk2dUITime.lastRealTime = (double)Time.realtimeSinceStartup;
        tk2dUITime._deltaTime = Time.maximumDeltaTime;
    }

    public static void Update()
    {
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        // Near-zero timeScale uses real elapsed time capped at 1/15 s, so a 0.2 s gap yields about
        // 0.0667; otherwise dividing by timeScale undoes scaling, so 0.008 at timeScale 0.5 gives
        // 0.016.
        if ((double)Time.timeScale < 0.0009999999776482582)
            tk2dUITime._deltaTime = Mathf.Min(0.06666667f, (float)((double)realtimeSinceStartup - tk2dUITime.lastRealTime));
        else
            tk2dUITime._deltaTime = Time.deltaTime / Time.timeScale;
        // The baseline is refreshed on both branches, so a later paused frame measures only its
        // own gap.
        tk2dUITime.lastRealTime = (double)realtimeSinceStartup;
    }
}
