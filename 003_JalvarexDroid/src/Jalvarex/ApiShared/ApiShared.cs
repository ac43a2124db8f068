// TransitionTextTargetBinding imports this namespace but uses none of its types.
namespace Jalvarex.ApiShared
{
}
