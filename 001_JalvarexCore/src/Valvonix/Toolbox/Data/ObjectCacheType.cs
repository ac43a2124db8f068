namespace Valvonix.Toolbox.Data
{
	/// <summary>
	/// Only one member, so the default value is SomeItems.
	/// </summary>
	public enum ObjectCacheType
	{
		SomeItems,
	}
}
