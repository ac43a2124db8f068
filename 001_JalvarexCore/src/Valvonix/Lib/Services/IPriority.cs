/*
 * Declares an integer priority that implementers expose to be ranked.
 */
namespace Valvonix.Lib.Services
{
	public interface IPriority
	{
		int Priority { get; }
	}
}
