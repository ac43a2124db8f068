/*
 * Declares error reporting, which takes an exception and an optional dictionary of string
 * properties that defaults to null.
 */
using System;
using System.Collections.Generic;

namespace Jalvarex.Lib.Services
{
    public interface IAzureMobileCenterService
    {
        void TrackError(Exception exception, IDictionary<string, string> properties = null);
    }
}
