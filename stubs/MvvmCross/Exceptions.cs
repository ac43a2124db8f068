// Stand-in for MvvmCross 6.1 (MvvmCross.Exceptions), written from this repository's callers.
using System;

namespace MvvmCross.Exceptions
{
    /// <summary>
    /// This stub uses the message as given; MvvmCross's MvxException constructors format it with
    /// string.Format and take the inner exception before the message.
    /// </summary>
    public class MvxException : Exception
    {
        public MvxException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message)
            : base(message)
        {
        }
    }
}
