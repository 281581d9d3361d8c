namespace ValnoDor.ViewModels.Shared.Controls.Menu
{
    /// <summary>
    /// The launch-monitor item; found by its name "Syvatro".
    /// </summary>
    public class SyvatroMenuItem : MenuItemViewModel
    {
        public SyvatroMenuItem() : base("Syvatro")
        {
            IsSelected = false;
        }
    }
}
