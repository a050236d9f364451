/*
 * Runs BaseOperation coroutines one at a time in the order they were added. Add starts only the
 * first operation on an idle queue, and each operation's completion report starts the next head.
 * Started and completed notifications go out through NotificationCenter. The list holds both the
 * running head and the waiting operations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OperationQueue : MonoBehaviour 
{
    private List<BaseOperation> _operations;
    
    public OperationQueue()
    {
        _operations = new List<BaseOperation>();
    }
    
    public static OperationQueue Instantiate()
    {
        var go = new GameObject("Operation Queue");
        return go.AddComponent<OperationQueue>();
    }
    
    public static void Destroy(OperationQueue queue)
    {
        Destroy(queue.gameObject);
    }
    
    /// <summary>
    /// The queue is assigned before the coroutine starts because completion reports back through
    /// it. Only an operation added to an idle queue, and not already canceled, starts here; later ones
    /// wait for OperationCompleted.
    /// </summary>
    public void Add(BaseOperation op)
    {
        bool idle = _operations.Count == 0;
        _operations.Add(op);
        op.Queue = this;
        
        if (idle)
            RemoveCanceled();
        if (idle && _operations.Count == 1)
        {
            NotificationCenter.Instance.PostNotification(NotificationType.OperationQueueStarted, this);
            StartCoroutine(op.Start());
        }
    }
    
    public void OperationCompleted(BaseOperation op)
    {
        // Removing the finished operation before choosing the next one keeps index 0 as the
        // operation to run.
        _operations.Remove(op);
        
        var next = NextOperation();
        if (next == null)
            NotificationCenter.Instance.PostNotification(NotificationType.OperationQueueCompleted, this);
        else
            StartCoroutine(next.Start());
    }

    public BaseOperation NextOperation()
    {
        if (_operations.Count == 0)
            return null;
        
        // Canceled waiting operations are dropped here, so after CancelAll the running operation
        // reports completion and the queue then posts OperationQueueCompleted.
        RemoveCanceled();
        if (_operations.Count == 0)
            return null;

        return _operations[0];
    }
    
    public void CancelAll()
    {
        // Only sets flags; nothing is removed until the running operation's loop sees its flag and
        // reports completion.
        foreach (BaseOperation op in _operations)
        {
            op.Cancel();
        }
    }
    
    private void RemoveCanceled()
    {
        for (int i = _operations.Count - 1; i >= 0; --i)
        {
            BaseOperation op = _operations[i];
            if (op.Canceled)
                _operations.RemoveAt(i);
        }
    }
}
