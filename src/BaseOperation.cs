/*
 * Drives a subclass's Run iterator one step per yield until the subclass sets Completed or the
 * operation is canceled, then reports to the owning OperationQueue.
 */
using System.Collections;

public class BaseOperation
{
    public OperationQueue Queue;
    public bool Canceled;
    public bool Completed;

    public BaseOperation()
    {
    }

    public IEnumerator Start()
    {
        var run = Run();
        // Both flags are checked before each step, so after Cancel no further step of Run
        // executes.
        while (!Canceled && !Completed)
        {
            run.MoveNext();
            yield return run.Current;
        }

        Complete();
    }

    public virtual IEnumerator Run()
    {
        Completed = true;
        yield return null;
    }

    public virtual void Cancel()
    {
        Canceled = true;
    }

    private void Complete()
    {
        Queue.OperationCompleted(this);
    }
}
