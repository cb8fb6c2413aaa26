/*
 * Exposes the inner list's current selection as a File, or null when nothing is selected or the
 * item isn't a File.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using XDCCManager.Model.Files;

namespace XDCCManager.Controls
{
	/// <summary>
	/// Interaction logic for FileList.xaml
	/// </summary>
	public partial class FileList : UserControl
	{
		public FileList()
		{
			InitializeComponent();
		}

		public File SelectedFile {
			get { return list.SelectedItem as File; }
		}
	}
}
