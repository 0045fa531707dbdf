/*
 * Runs a background thread in lockstep with Unity's per-frame Update, handing control back and
 * forth through two manual-reset events.
 */
using System.Threading;

using UnityEngine;

public class ThreadedBehaviour : MonoBehaviour
{
    private Thread ChildThread;

    /// <summary>
    /// Both events start signaled, so the first Update does not block on MainThreadWait.
    /// </summary>
    private EventWaitHandle ChildThreadWait = new EventWaitHandle(true, EventResetMode.ManualReset);
    private EventWaitHandle MainThreadWait = new EventWaitHandle(true, EventResetMode.ManualReset);

    private void ChildThreadLoop()
    {
        ChildThreadWait.Reset();
        ChildThreadWait.WaitOne();  // Wait until the main thread signals us
        while (true)
        {
            // Reset before signaling main, so the following wait blocks until Update sets it
            // again.
            ChildThreadWait.Reset();
            EventWaitHandle.SignalAndWait(MainThreadWait, ChildThreadWait);
        }
    }

    private void Awake()
    {
        ChildThread = new Thread(new ThreadStart(ChildThreadLoop));
        ChildThread.Start();
    }

    public virtual void Update ()
    {
        MainThreadWait.WaitOne();  // Wait until the child thread signals us
        // The event is manual-reset, so without this the later wait would return at once.
        MainThreadWait.Reset();

        ChildThreadWait.Set();  // Signal to the child thread
        EventWaitHandle.SignalAndWait(ChildThreadWait, MainThreadWait);
    }
}
