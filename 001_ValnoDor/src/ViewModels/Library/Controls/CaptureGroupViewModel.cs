/*
 * Groups capture tiles under one date key for display, copying the given tiles into a bindable
 * collection when constructed.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class CaptureGroupViewModel : CoreViewModel
    {
        public DateTime Category { get; set; }
        public BindableCollection<SingleCaptureTileViewModel> Captures { get; }

        public CaptureGroupViewModel(DateTime category, IEnumerable<SingleCaptureTileViewModel> captures)
            : base(false)
        {
            this.Category = category;
            Captures = new BindableCollection<SingleCaptureTileViewModel>(captures);
        }
    }
}
