/*
 * Declares a mapping from a list position to the index of the item template used for that row.
 */
namespace Valvonix.Toolbox.Tools
{
    public interface IMvxMultiListView
    {
        int GetItemTemplateIndex(int position);
    }
}
