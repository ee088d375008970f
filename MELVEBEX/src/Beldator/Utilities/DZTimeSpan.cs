/*
 * Records a message and the Environment.TickCount value at the moment it is constructed.
 */
using System;

namespace Beldator.Utilities
{
    public class DZTimeSpan : IDisposable
    {
        protected int startTick;
        protected string message = "";

        public DZTimeSpan(string msg)
        {
            message = msg;
            startTick = Environment.TickCount;
        }

        public void Dispose()
        {
        }
    }
}
