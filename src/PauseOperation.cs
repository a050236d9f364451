/*
 * Completes once Time.time has advanced by pauseTime; e.g. 0.5 started at 10.0 ends on the first
 * frame at 10.5 or later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PauseOperation : BaseOperation 
{
    private float _pauseTime;
    
    public PauseOperation(float pauseTime)
    {
        _pauseTime = pauseTime;
    }
    
    public override IEnumerator Run()
    {
        float start = Time.time;
        while (Time.time - start < _pauseTime)
            yield return null;
        
        Completed = true;
    }
}
