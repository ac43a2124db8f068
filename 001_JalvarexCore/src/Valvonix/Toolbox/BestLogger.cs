/*
 * Prefixes trace text with the method and line number and sends it to Vap at Trace level; s is
 * invoked only when either trace flag is true.
 */
using System;
using System.Diagnostics;
using Valvonix.Toolbox.Tools;
using Valvonix.Services;
using MvvmCross.Logging;

namespace Valvonix.Toolbox
{
	public class BestLogger: IBestLogger
	{
		public void Trace(Func<string> s, bool traceEnabled = true, string method = null,
                   int lineNumber = 0)
		{
			if (traceEnabled || TraceEnabled)
			{
				Vap.Trace(
					$"{method}:{lineNumber} {s()}".Replace("{", "{{")
						.Replace("}",
							"}}"));
			}
		}

		public bool TraceEnabled { get; set; } = true;
	}
}
