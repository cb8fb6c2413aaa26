/*
 * Hosts the action list's XAML-defined layout; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using XDCCManager.Model.Actions;
using System.Windows.Controls.Primitives;
using System.Collections.Concurrent;

namespace XDCCManager.Controls
{
    public partial class ActionList : UserControl
    {
        public ActionList()
        {
            InitializeComponent();
        }
    }
}
