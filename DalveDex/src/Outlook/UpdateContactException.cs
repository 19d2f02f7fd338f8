/*
 * An exception that carries one or more ContactValidator failure reasons. The single-reason
 * constructor wraps its argument in a new one-element list.
 */
using System;
using System.Collections.Generic;

namespace DalveDex.Outlook
{
    public class UpdateContactException : Exception
    {
        public IList<ContactValidator.FailureReason> FailureReasons { get; private set; }

        public UpdateContactException(ContactValidator.FailureReason failureReason)
        {
            FailureReasons = new List<ContactValidator.FailureReason> {failureReason};
        }

        public UpdateContactException(IList<ContactValidator.FailureReason> failureReasons)
        {
            // Keeps the caller's list itself, not a copy.
            FailureReasons = failureReasons;
        }
    }
}
