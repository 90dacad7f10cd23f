// Stand-in for the Windows API calls WaitForSingleObject and ReleaseMutex, which Mono does not have.
// It really waits for and releases the mutex, through System.Threading.Mutex.
using System.Threading;

namespace MIDISynth
{
    public static partial class Module1
    {
        public const uint WAIT_OBJECT_0 = 0;

        public const uint WAIT_TIMEOUT = 258;

        public const uint INFINITE = 4294967295u;

        public static uint WaitForSingleObject(Mutex hHandle, uint dwMilliseconds)
        {
            int nTimeout = dwMilliseconds == INFINITE ? Timeout.Infinite : (int)dwMilliseconds;

            return hHandle.WaitOne(nTimeout) ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
        }

        public static int ReleaseMutex(Mutex hMutex)
        {
            hMutex.ReleaseMutex();
            return 1;
        }
    }
}
