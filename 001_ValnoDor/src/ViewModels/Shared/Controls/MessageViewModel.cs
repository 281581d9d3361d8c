/*
 * Holds a fixed message for display and falls back to a waiting notice when no text is given.
 */
using Caliburn.Micro;
using System.Windows;


namespace ValnoDor.ViewModels.Shared.Controls
{
    public class MessageViewModel
    {
        public string Message { get; }

        public MessageViewModel() : this("Please wait...") { }
        public MessageViewModel(string message)
        {
            Message = message;
        }
    }
}
