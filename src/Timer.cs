using UnityEngine;
using System.Collections;

/// <summary>
/// Timer used to perform callback each time the set interval has elapsed.
/// This will live in memory past scene levels, don't forget to cleanup!
/// </summary>
public class Timer
{
    public System.Action Lambda;
    public float Interval;
    public bool Repeats;

    private bool _isRunning;
    private float _elapsed;
    private int _generation;

    /// <summary>
    /// Initializes a new instance of the <see cref="Timer"/> class.
    /// </summary>
    /// <param name="interval">Interval.</param>
    /// <param name="repeats">Whether the timer repeats.</param>
    /// <param name="lambda">Lambda callback.</param>
    public Timer(float interval, bool repeats, System.Action lambda)
    {
        Interval = interval;
        Repeats = repeats;
        Lambda = lambda;
        _elapsed = 0;
    }

    /// <summary>
    /// Returns true if timer is running, false if stopped or paused.
    /// </summary>
    /// <value><c>true</c> if is running; otherwise, <c>false</c>.</value>
    public bool IsRunning { get { return _isRunning; } }

    /// <summary>
    /// Gets the amount of time elapsed so far.
    /// </summary>
    /// <value>The elapsed.</value>
    public float Elapsed { get { return _elapsed; } }

    /// <summary>
    /// Starts the coroutine.
    /// </summary>
    public void Start()
    {
        // Guards against a second coroutine advancing the same timer twice per frame.
        if (_isRunning)
            return;

        _isRunning = true;
        _generation++;
        AutoInstantiatingSingleton<CoroutineProxy>.Instance.StartCoroutine(Run());
    }

    /// <summary>
    /// Stops the timer and coroutine.  Must call Start to begin again.  Elapsed gets reset, as well.
    /// </summary>
    public void Stop()
    {
        // The coroutine notices on its next frame and exits, so the callback never fires after
        // this.
        _isRunning = false;
        _elapsed = 0;
    }

    /// <summary>
    /// Pause the timer and coroutine. Call Start to begin again.  
    /// </summary>
    public void Pause()
    {
        // Keeps _elapsed, so a later Start resumes the interval where it left off.
        _isRunning = false;
    }

    /// <summary>
    /// Run the coroutine,  Add to CoroutineProxy GO.StartCoroutine();
    /// </summary>
    /// <returns>The run.</returns>
    public IEnumerator Run()
    {
        int generation = _generation;
        while (_isRunning && generation == _generation)
        {
            // Counts scaled frame time, so the timer slows or stops with Time.timeScale.
            _elapsed += Time.deltaTime;
            // Strictly greater, and at most one callback per frame even if a long frame spans
            // several intervals. Lambda must not be null.
            if (_elapsed > Interval)
            {
                if (!Repeats)
                    _isRunning = false;
                Lambda();
                // Subtracting keeps the overshoot: Interval 1 and frames of 0.4 give 0.4, 0.8,
                // 1.2, then fire with 0.2 carried.
                _elapsed -= Interval;
            }

            yield return null;
        }
    }
}
