// Stand-in for Thread.SetProcessorAffinity, which pins a thread to Xbox 360 hardware threads:
// there are none here, so it has no effect.
namespace System.Threading
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
