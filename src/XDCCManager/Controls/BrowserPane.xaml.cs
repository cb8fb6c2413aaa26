using System.Windows;
using System.Windows.Controls;

namespace XDCCManager.Controls
{
    /// <summary>
    /// Interaction logic for BrowserPane.xaml
    /// </summary>
    public partial class BrowserPane : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind holds no logic.
        /// </summary>
        public BrowserPane()
        {
            InitializeComponent();
        }
    }
}
