/*
 * Resource manager that loads resources for a base name from an assembly and exposes them through
 * IResourceManager.
 */
using System.Reflection;
using System.Resources;
using Jalvarex.Lib.Resources;

namespace Jalvarex
{
    public class AgileResourceManager : ResourceManager, IResourceManager
    {
        public AgileResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {

        }
    }
}
