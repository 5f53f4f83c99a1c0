/*
 * Lets queued dispatcher work run on the current thread by pushing a nested message loop, which a
 * background-priority callback ends once the queue reaches that priority.
 */
using System.Windows.Threading;

namespace Utilities
{
    class App
    {
        internal static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();

            // Background priority sits below input and rendering, so the exit callback runs only
            // after those queued items are handled.
            DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, ExitFrameCallback, frame);
            Dispatcher.PushFrame(frame);

            // If the frame ended before the callback ran, aborting it stops it from ending some
            // later frame.
            if (dispatcherOperation.Status != DispatcherOperationStatus.Completed)
            {
                dispatcherOperation.Abort();
            }
        }

        static readonly DispatcherOperationCallback ExitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            if (frame != null)
            {
                frame.Continue = false;
            }
            return null;
        }
    }
}
