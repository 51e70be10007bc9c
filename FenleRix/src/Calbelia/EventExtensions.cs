/*
 * Extension-method forms of EventServices.Raise, so a possibly null event field can be raised as
 * handler.Raise(sender, e). Each overload forwards its arguments unchanged, and DebuggerHidden
 * keeps the debugger from stepping into these wrappers.
 */
using System;
using System.Diagnostics;

namespace Calbelia
{
    public static class EventExtensions
    {
        [DebuggerHidden]
        public static void Raise(this Delegate handler, object sender, EventArgs e)
        {
            EventServices.Raise(handler, sender, e);
        }

        [DebuggerHidden]
        public static void Raise(this Delegate handler, object sender)
        {
            EventServices.Raise(handler, sender);
        }

        [DebuggerHidden]
        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e)
            where TEventArgs : EventArgs
        {
            EventServices.Raise(handler, sender, e);
        }
    }
}
