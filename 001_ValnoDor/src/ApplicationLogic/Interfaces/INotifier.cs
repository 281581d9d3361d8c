/*
 * Declares showing a message, with or without a title, at a NotificationLevel severity;
 * implementers are disposable.
 */
using System;
using System.CodeDom;

namespace ValnoDor.ApplicationLogic.Interfaces
{
    public interface INotifier : IDisposable
    {
        void Notify(string title, string message, NotificationLevel notificationLevel);
        void Notify(string message, NotificationLevel notificationLevel);
    }
}
