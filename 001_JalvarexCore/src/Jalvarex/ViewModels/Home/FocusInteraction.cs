/*
 * An interaction type over string and bool with no members of its own.
 */
using Valvonix.Mvvmcross.Interactions;

namespace Jalvarex.ViewModels.Home
{
	public sealed class FocusInteraction : Interaction<string, bool>
	{ }
}
