/*
 * Component whose IsOn property shows or hides its own game object, reached through a lazily
 * created, lock-guarded static instance. Start syncs the flag with the object's current active
 * state and then switches it off.
 */
using UnityEngine;

public class GameBlocker : BehaviourBase
{

  #region Singleton
  private static GameBlocker _instance;
  private static object _syncRoot = new object();

  public static GameBlocker Instance
  {
    get
    {
      if (_instance == null)
      {
        lock (_syncRoot)
        {
          if (_instance == null)
            _instance = new GameBlocker();
        }
      }

      return _instance;
    }
  }
  #endregion

  private bool _isOn = false;
  public bool IsOn
  {
    get
    {
      return _isOn;
    }
    set
    {
      // Assigning the current value does nothing, so SetActive is only called on real changes.
      if (_isOn == value)
      {
        return;
      }

      _isOn = value;

      if (_isOn)
      {
        if (!this.CachedGameObject.activeSelf)
          this.CachedGameObject.SetActive(true);
      }
      else
      {
        if (this.CachedGameObject.activeSelf)
          this.CachedGameObject.SetActive(false);
      }
    }
  }

  public void Start()
  {
    // Syncing first makes the following IsOn = false actually deactivate an object that starts
    // active, instead of being skipped as unchanged.
    _isOn = this.CachedGameObject.activeSelf;
    this.IsOn = false;
  }
}
