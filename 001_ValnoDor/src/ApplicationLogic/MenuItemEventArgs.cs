/*
 * Event arguments that hand handlers one IMenuItem, stored in TriggeringChild.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using System;

namespace ValnoDor.ApplicationLogic
{
    public class MenuItemEventArgs : EventArgs
    {
        public IMenuItem TriggeringChild { get; set; }

    }
}
