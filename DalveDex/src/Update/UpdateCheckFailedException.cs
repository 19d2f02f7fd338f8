/*
 * Carries a non-null reason text, exposed through Reason; the base exception message is left at
 * its default.
 */
using System;
using ZenleRo.Base;

namespace DalveDex.Update
{
    public class UpdateCheckFailedException : Exception
    {
        private readonly string _reason;

        public string Reason
        {
            get { return _reason; }
        }

        public UpdateCheckFailedException(string reason)
        {
            _reason = Precondition.NotNull(reason, "reason");
        }
    }
}
