/*
 * Records the processor count as a thread limit and creates an empty thread list at construction;
 * Init does nothing.
 */
using System.Threading;
using System.Collections.Generic;
using ZallaRex.Utility;

public class BackendMTMan
{
    public void Init()
    {
        
    }

    int thrLimit = 0;
    List<Thread> threads = null;
    public BackendMTMan()
    {
        thrLimit = System.Environment.ProcessorCount;
        threads = new List<Thread>();
    }

}
