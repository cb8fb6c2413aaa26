/*
 * Shows packs in a list and runs an edit popup for them. Edit_Click records the clicked row's pack
 * in modifiedPack and shows a copy of it in the editor. The editor's Ok and Remove events turn
 * that pack into an edit or delete action for the action queue, while Cancel just hides the
 * editor. Each of the three outcomes clears modifiedPack. Selection changes keep
 * IsSelectionEditable current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using XDCCManager.Model.Packs;

namespace XDCCManager.Controls
{
	/// <summary>
	/// Interaction logic for PackList.xaml
	/// </summary>
	public partial class PackList : UserControl
	{
		IPack modifiedPack;
		EditedPack editPack;

		public static readonly DependencyProperty EditorProperty =
			DependencyProperty.Register("Editor", typeof(Popups.PackEditor), typeof(PackList), new UIPropertyMetadata(null,(d, args) => {
				var pe = args.OldValue as Popups.PackEditor;
				if (pe != null) {
					pe.Remove -= (d as PackList).editor_Remove;
					pe.Cancel -= (d as PackList).editor_Cancel;
					pe.Ok     -= (d as PackList).editor_Ok;
				}
				pe = args.NewValue as Popups.PackEditor;
				if (pe != null) {
					pe.Remove += (d as PackList).editor_Remove;
					pe.Cancel += (d as PackList).editor_Cancel;
					pe.Ok     += (d as PackList).editor_Ok;
				}
			}));
		
		public PackList()
		{
			InitializeComponent();
		}
		
		public Popups.PackEditor Editor {
			get { return (Popups.PackEditor)GetValue(EditorProperty); }
			set { SetValue(EditorProperty, value); }
		}

		/// <summary>
		/// Needs modifiedPack from Edit_Click and pairs it with the edited copy carried in the
		/// event args.
		/// </summary>
		void editor_Ok(object sender, EventHandlers.PackEventArgs e)
		{
			var list = (this.FindResource("ServedFilesContextDataSource") as Model.ServedFilesContext).ViewPacks;
			var action = list.EditPack(modifiedPack, e.Pack as EditedPack);
			(this.FindResource("ActionQueueContextDataSource") as Model.ActionQueueContext).AddAction(action);
			Editor.Visibility = Visibility.Collapsed;
			modifiedPack = null;
		}

		void editor_Cancel(object sender, EventArgs e)
		{
			Editor.Visibility = Visibility.Collapsed;
			modifiedPack = null;
		}

		void editor_Remove(object sender, EventArgs e)
		{
			var list = (this.FindResource("ServedFilesContextDataSource") as Model.ServedFilesContext).ViewPacks;
			var action = list.DeletePack(modifiedPack);
			(this.FindResource("ActionQueueContextDataSource") as Model.ActionQueueContext).AddAction(action);
			Editor.Visibility = Visibility.Collapsed;
			modifiedPack = null;
		}

		void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (Editor != null) {
				// The sender is a control inside a row, so the row's pack is found by walking up
				// from it.
				modifiedPack = FindPackItem(sender as DependencyObject);
				if (modifiedPack != null) {
					// The editor binds to this copy, so the original pack keeps its values until
					// Ok applies them.
					editPack = new EditedPack() { Source = modifiedPack };
					editPack.Description = modifiedPack.Description;
					editPack.Note = modifiedPack.Note;
					Editor.DataContext = editPack;
					Editor.Visibility = Visibility.Visible;
				}
			}
		}
		
		/// <summary>
		/// Climbs visual parents to the first ListBoxItem; returns null if none is found or its
		/// DataContext isn't an IPack.
		/// </summary>
		IPack FindPackItem(DependencyObject element)
		{
			// Try to find list item which is ListBoxItem
			while (element != null) {
				if (element is ListBoxItem) break;
				element = System.Windows.Media.VisualTreeHelper.GetParent(element);
			}
			if (element == null) return null;
			else return (element as FrameworkElement).DataContext as IPack;
		}

		public IPack SelectedPack {
			get { return list.SelectedItem as IPack; }
			set { list.SelectedItem = value; }
		}
		
		void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Nothing selected or a DeletedPack selected makes the selection not editable.
			IsSelectionEditable = this.SelectedPack != null && !(this.SelectedPack is DeletedPack);
		}

		public static readonly DependencyProperty IsSelectionEditableProperty =
			DependencyProperty.Register("IsSelectionEditable", typeof(bool), typeof(PackList), new UIPropertyMetadata(false));
		
		public bool IsSelectionEditable {
			get { return (bool)GetValue(IsSelectionEditableProperty); }
			set { SetValue(IsSelectionEditableProperty, value); }
		}
	}
}
