/*
 * Declares a factory that builds an IDataStore from a data store name.
 */
using Valvonix.Toolbox.Data;

namespace Valvonix.Lib.Data
{
	public interface IDataStoreFactory
	{
		IDataStore CreateDataStore(string dataStoreName);
	}
}
