/*
 * Declares a Google login that accepts an optional callback to dismiss a spinner and a flag, true
 * by default, that allows interactive sign-in.
 */
using System;
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
	public interface IGoogleService
	{
		Task<GoogleLoginResult> Login(Action dismissSpinner = null, bool isInteractive = true);
	}
}
