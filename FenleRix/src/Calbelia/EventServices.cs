/*
 * Raises events while tolerating a null handler, which simply returns without calling anything.
 * The untyped overloads call through DynamicInvoke with (sender, e) and supply EventArgs.Empty
 * when no args are given. The generic overload calls the EventHandler directly.
 */
using System;
using System.Diagnostics;

namespace Calbelia
{
    public static class EventServices
    {
        [DebuggerHidden]
        public static void Raise(Delegate handler, object sender, EventArgs e)
        {
            if (handler == null)
            {
                return;
            }

            handler.DynamicInvoke(new[] { sender, e });
        }

        [DebuggerHidden]
        public static void Raise(Delegate handler, object sender)
        {
            Raise(handler, sender, EventArgs.Empty);
        }

        [DebuggerHidden]
        public static void Raise<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs e)
            where TEventArgs : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            handler(sender, e);
        }
    }
}
