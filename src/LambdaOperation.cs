/*
 * Wraps a delegate as a queue operation: Run calls it once on its first step, then marks the
 * operation completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LambdaOperation : BaseOperation 
{
    public delegate void Lambda();
    private Lambda _lambda;
    
    public LambdaOperation(Lambda lambda)
    {
        _lambda = lambda;
    }
    
    public override IEnumerator Run()
    {
        _lambda();
        Completed = true;
        yield return null;
    }
}
