using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This allows you to easily animate a sprite using frames from its sprite collection.
/// </summary>
[ExecuteInEditMode]
public class SpriteAnimationHelper : MonoBehaviour
{
    int _lastRandomIndex;
    tk2dSprite _sprite;
    float _delta = 0f;
    int _index = 0;

    [HideInInspector]
    [SerializeField] int _fps = 30;
    [HideInInspector]
    [SerializeField] string _prefix = string.Empty;
    [SerializeField]
    [HideInInspector]
    bool _loop = true;

    bool _active = true;
    List<string> _spriteNames = new List<string>();

    // Returns the number of frames
    public int Frames
    {
        get
        {
            return _spriteNames.Count;
        }
    }

    /// <summary>
    /// Returns/sets the framerate of the animation.
    /// </summary>
    public int FramesPerSecond
    {
        get { return _fps; }
        set { _fps = value; }
    }

    /// <summary>
    /// Returns/sets the name used when searching for frames.
    /// </summary>
    public string NamePrefix
    {
        get { return _prefix; }

        set
        {
            if (_prefix != value)
            {
                _prefix = value;
                RebuildSpriteList();
            }
        }
    }

    /// <summary>
    /// Returns/sets the looping behavior of this animation.
    /// </summary>
    public bool Loop
    {
        get { return _loop; }
        set { _loop = value; }
    }

    /// <summary>
    /// Returns the playback state of this animation.
    /// </summary>
    public bool IsPlaying
    {
        get { return _active; }
    }

    /// <summary>
    /// The initialization function. Called on the frame when a script is enabled just before any
    /// of the Update methods is called the first time.
    /// </summary>
    public void Start()
    {
        RebuildSpriteList();
    }

    /// <summary>
    /// Animates the sprite from the texture atlas if the time has been reached according
    /// to the framerate and state.
    /// </summary>
    public void Update()
    {
        // Needs at least two frames, because the no-repeat loop below would never end with only
        // one.
        if (_active && _spriteNames.Count > 1 && Application.isPlaying && _fps > 0f)
        {
            _delta += Time.deltaTime;

            float rate = 1f / _fps;

            if (rate < _delta)
            {
                // Carries over the leftover time so the average rate holds; only one frame
                // advances per Update, even after a long stall.
                _delta = (rate > 0f) ? _delta - rate : 0f;

                // _index only counts frames toward the end of a cycle; the frame actually shown is
                // chosen at random.
                if (++_index >= _spriteNames.Count)
                {
                    _index = 0;
                    // Without looping, playback stops after one full cycle of frame counts,
                    // leaving the last random frame on screen.
                    _active = Loop;
                }
                if (_active)
                {
                    var nextrandomindex = Random.Range(0, _spriteNames.Count);
                    // Rerolls until the pick differs from the previous frame, so the same frame
                    // never shows twice in a row.
                    while (_lastRandomIndex == nextrandomindex)
                    {
                        nextrandomindex = Random.Range(0, _spriteNames.Count);
                    }
                    _lastRandomIndex = nextrandomindex;
                    _sprite.spriteName = _spriteNames[nextrandomindex];
                }
            }
        }
    }

    /// <summary>
    /// Scans the texture atlas for all matching names storing the names for use during play back.
    /// </summary>
    void RebuildSpriteList()
    {
        if (_sprite == null)
        {
            _sprite = GetComponent<tk2dSprite>();
        }

        // The list is cleared even when no sprite or collection is found, which leaves the
        // animation idle.
        _spriteNames.Clear();

        if (_sprite != null && _sprite.Collection != null)
        {
            tk2dSpriteDefinition[] list = _sprite.Collection.inst.spriteDefinitions;

            if (list != null)
            {
                for (int i = 0, imax = list.Length; i < imax; ++i)
                {
                    tk2dSpriteDefinition sprite = list[i];

                    // An empty prefix matches every sprite in the collection.
                    if (string.IsNullOrEmpty(_prefix) || sprite.name.StartsWith(_prefix))
                    {
                        _spriteNames.Add(sprite.name);
                    }
                }

                // Sorting by name keeps the order stable, which Reset relies on to show the first
                // name.
                _spriteNames.Sort();
            }
        }
    }

    /// <summary>
    /// Resets from the start of the animation and starts playback.
    /// </summary>
    public void Reset()
    {
        _active = true;
        _index = 0;

        if (_sprite != null && _spriteNames.Count > 0)
        {
            _sprite.spriteName = _spriteNames[_index];
        }
    }
}
