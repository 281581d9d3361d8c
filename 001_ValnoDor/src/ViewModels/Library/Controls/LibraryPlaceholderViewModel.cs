/*
 * Empty model shown in the library content area when no client is selected.
 */
namespace ValnoDor.ViewModels.Library.Controls
{
    public class LibraryPlaceholderViewModel
    {
    }
}
