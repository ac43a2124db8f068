// Stand-in for MvvmCross 6.1 (MvvmCross.Converters): core files only import the namespace.
namespace MvvmCross.Converters
{
    internal static class MvxConvertersNamespace
    {
    }
}
