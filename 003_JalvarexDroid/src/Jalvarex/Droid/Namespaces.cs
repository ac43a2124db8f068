// Namespaces that files of this project import but take no type from.
namespace Jalvarex.Lib.Extensions
{
}

namespace Jalvarex.Lib.Models.Core
{
}

namespace Jalvarex.Lib.Startup
{
}

namespace ValvonixToolbox
{
}

namespace Valvonix.Lib.Helpers
{
}
