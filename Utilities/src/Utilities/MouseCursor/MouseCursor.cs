/*
 * Offers two independent ways to override the WPF mouse cursor, and both write the shared
 * Mouse.OverrideCursor. The busy cursor shows a wait cursor and clears it from an idle-priority
 * timer tick. The context stack lets nested using blocks each set a cursor and restore the
 * enclosing one when disposed. Because both write the same property, a pending busy-cursor tick
 * also clears a cursor set by an open context.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Utilities.MouseCursor
{
    public static class MouseCursor
    {
        #region Special Loading Cursor

        /// <summary>
        /// Sets a loading cursor and removes it again as soon as all messages in the message
        /// queue are processed
        /// </summary>
        public static void ShowLoadingCursorWhileUiBusy()
        {
            lock (_lockObject)
            {
                // Calls made while the cursor is already shown do nothing, so at most one timer
                // exists at a time.
                if (!_isLoadingCursorShown)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    _isLoadingCursorShown = true;
                    // This constructor starts the timer at once. With a zero interval, the tick
                    // waits only for the dispatcher to reach ApplicationIdle, which comes after
                    // queued higher-priority work such as input and layout. A running WPF
                    // Application is required, since Application.Current is read directly.
                    _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                }
            }
        }

        private static bool _isLoadingCursorShown;
        private static DispatcherTimer _dispatcherTimer;
        private static readonly object _lockObject = new object();

        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                Mouse.OverrideCursor = null;
                _isLoadingCursorShown = false;

                if (_dispatcherTimer != null)
                {
                    _dispatcherTimer.Stop();
                    _dispatcherTimer.Tick -= dispatcherTimer_Tick;
                    _dispatcherTimer = null;
                }
            }
        }

        #endregion Special Loading Cursor

        #region MouseCursorContext with Stack

        #region class MouseCursorContext

        public class MouseCursorContext : IDisposable
        {
            public event Action Disposed;

            private readonly Cursor _cursor;

            public Cursor Cursor
            {
                get { return _cursor; }
            }

            public MouseCursorContext(Cursor cursor)
            {
                _cursor = cursor;
            }

            public void Dispose()
            {
                if (Disposed != null)
                {
                    Disposed();
                }
            }
        }

        #endregion class MouseCursorContext

        private static readonly Stack<MouseCursorContext> _mouseCursorContextStack = new Stack<MouseCursorContext>();
        private static readonly object _mouseCursorContextStackLockObject = new object();

        /// <summary>
        /// Contexts must be disposed in reverse order of opening, because the dispose handler pops
        /// the top of the stack rather than the context being disposed.
        /// </summary>
        public static MouseCursorContext OpenMouseCursorContext(Cursor cursor)
        {
            var mouseCursorContext = new MouseCursorContext(cursor);
            mouseCursorContext.Disposed += mouseCursorContext_Disposed;

            lock (_mouseCursorContextStackLockObject)
            {
                _mouseCursorContextStack.Push(mouseCursorContext);
            }

            Mouse.OverrideCursor = cursor;

            return mouseCursorContext;
        }

        /// <summary>
        /// Example: opening Wait then Hand leaves the stack as [Wait, Hand] and shows Hand.
        /// Disposing Hand pops it and shows Wait again, and disposing Wait empties the stack and
        /// clears the override.
        /// </summary>
        private static void mouseCursorContext_Disposed()
        {
            MouseCursorContext mouseCursorContext;
            lock (_mouseCursorContextStackLockObject)
            {
                mouseCursorContext = _mouseCursorContextStack.Pop();
            }

            if (mouseCursorContext != null)
            {
                // When contexts are disposed in order, unsubscribing here makes a second Dispose
                // of the same context do nothing.
                mouseCursorContext.Disposed -= mouseCursorContext_Disposed;

                if (_mouseCursorContextStack.Count > 0)
                {
                    MouseCursorContext parentMouseCursorContext;
                    lock (_mouseCursorContextStackLockObject)
                    {
                        parentMouseCursorContext = _mouseCursorContextStack.Peek();
                    }
                    if (parentMouseCursorContext != null)
                    {
                        Mouse.OverrideCursor = parentMouseCursorContext.Cursor;
                    }
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        #endregion MouseCursorContext with Stack
    }
}
