/*
 * Exception type with no data; it carries only the default Exception message.
 */
using System;

namespace DalveDex.Outlook
{
    public class NoMapiProfilesException : Exception
    {
        public NoMapiProfilesException() { }
    }
}
