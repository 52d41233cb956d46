/*
 * Declares one check operation that reports its outcome through optional callbacks.
 */
using System;

namespace Unlock
{
    public interface IFingerprint
    {
        /// <summary>
        /// Both callbacks default to null, so callers may omit either.
        /// </summary>
        void FingerPrintChecking(Action successAction = null, Action failAction = null);
    }
}
