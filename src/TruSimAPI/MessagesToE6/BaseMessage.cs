/*
 * Gives every outbound message a Type value equal to its runtime class name.
 */
using System;

namespace PRIBEVIO.E6.TruSimAPI.MessagesToE6
{
    class BaseMessage
    {
        public string Type => GetType().Name;
    }
}
