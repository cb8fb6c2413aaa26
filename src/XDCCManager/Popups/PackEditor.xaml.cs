/*
 * Turns three button clicks into events for the hosting code. Ok hands over the DataContext, cast
 * to IPack, inside a PackEventArgs, while Cancel and Remove carry no data; acting on the pack is
 * left to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XDCCManager.EventHandlers;
using XDCCManager.Model.Packs;

namespace XDCCManager.Popups
{
    /// <summary>
    /// Edits the Description and Note of its DataContext, the pack that Ok hands on.
    /// </summary>
    public partial class PackEditor : UserControl
    {
        public event EventHandler<PackEventArgs> Ok;
        public event EventHandler Cancel;
        public event EventHandler Remove;

        public PackEditor()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not an IPack, the as cast yields null and Ok still fires, carrying
            // a null pack.
            if (Ok != null)
                Ok(this, new PackEventArgs(DataContext as IPack));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Cancel != null)
                Cancel(this, EventArgs.Empty);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Remove != null)
                Remove(this, EventArgs.Empty);
        }
    }
}
