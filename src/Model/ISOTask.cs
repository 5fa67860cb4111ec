namespace ISOCraft.Model;

// What the creator and the extractor share: one task at a time, stopped at its next file or buffer,
// and exactly one finish status per task, raised while IsStopped still tells a stopped task.
public abstract class ISOTask<TStatus>
{
    public event EventHandler<TStatus> OnStatusChangeListener;
    public bool IsStopped { get; private set; } = true;

    public void Stop() => IsStopped = true;

    protected void Run(TStatus start, TStatus finish, Action work)
    {
        IsStopped = false;
        OnStatusChangeListener?.Invoke(this, start);
        try
        {
            work();
        }
        catch (Exception e)
        {
            // A failed task ends as a stopped one, so it is not reported as done.
            if (e is not OperationCanceledException)
                Console.Error.WriteLine(e);
            IsStopped = true;
        }
        OnStatusChangeListener?.Invoke(this, finish);
        IsStopped = true;
    }

    protected void CheckStopped()
    {
        if (IsStopped)
            throw new OperationCanceledException();
    }
}
