/*
 * Exception type that adds no members, only the standard empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace Talmero.App
{
    public class RelayCommandStopException : Exception
    {
        public RelayCommandStopException() { }
        public RelayCommandStopException(string message) : base(message) { }
        public RelayCommandStopException(string message, Exception inner) : base(message, inner) { }
    }
}
