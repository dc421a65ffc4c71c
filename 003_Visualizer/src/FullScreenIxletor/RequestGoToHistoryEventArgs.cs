/*
 * Carries the current and requested positions in a history list for a go-to-history request.
 */
using System;

namespace FullScreenIxletor
{
    public class RequestGoToHistoryEventArgs : EventArgs
    {
        public int CurrentHistoryIndex { get; set; }
        public int RequestedHistoryIndex { get; set; }
    }
}
