/*
 * Handles the served-files page buttons. Each handler takes the selection from packList or
 * fileList and does nothing if it is null. Otherwise it asks the IPackList held by the
 * ServedFilesContextDataSource resource to move, add or delete. The action that comes back is
 * passed to the ActionQueueContextDataSource resource. The view changes at once, while the action
 * is only queued.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using XDCCManager.Model;
using XDCCManager.Model.Files;
using XDCCManager.Model.Actions;
using XDCCManager.Model.Packs;
using XDCCManager.Popups;

namespace XDCCManager.Pages
{
    /// <summary>
    /// Interaction logic for ServedFilesManager.xaml
    /// </summary>
    public partial class ServedFilesManager : UserControl
    {
        public ServedFilesManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dependency property defaults to null, so the editor can be set from XAML or
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(PackEditor), typeof(ServedFilesManager), new UIPropertyMetadata(null));
        public PackEditor Editor
        {
            get { return (PackEditor)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            IPack selectedPack = packList.SelectedPack;

            if (selectedPack != null)
            {
                IPackList editView = (this.FindResource("ServedFilesContextDataSource") as ServedFilesContext).ViewPacks;
                // The view reorders at once and raises a Move event for the list to follow.
                IAction move = editView.MovePack(selectedPack, MoveDirection.Up, 1);

                ActionQueueContext context = (this.FindResource("ActionQueueContextDataSource") as ActionQueueContext);
                context.AddAction(move);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            File selectedFile = fileList.SelectedFile;

            if (selectedFile != null)
            {
                IPackList editView = (this.FindResource("ServedFilesContextDataSource") as ServedFilesContext).ViewPacks;
                // The file appears as a new pack at the end of the view.
                IAction addPack = editView.AddFile(selectedFile);

                ActionQueueContext context = (this.FindResource("ActionQueueContextDataSource") as ActionQueueContext);
                context.AddAction(addPack);
            }
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            IPack selectedPack = packList.SelectedPack;

            if (selectedPack != null)
            {
                IPackList editView = (this.FindResource("ServedFilesContextDataSource") as ServedFilesContext).ViewPacks;
                IAction move = editView.MovePack(selectedPack, MoveDirection.Down, 1);

                ActionQueueContext context = (this.FindResource("ActionQueueContextDataSource") as ActionQueueContext);
                context.AddAction(move);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            IPack selectedPack = packList.SelectedPack;

            if (selectedPack != null)
            {
                IPackList editView = (this.FindResource("ServedFilesContextDataSource") as ServedFilesContext).ViewPacks;
                // The cast gives null when DeletePack returns null for an already deleted pack, or
                // when the action isn't an IPackAction.
                IPackAction delete = editView.DeletePack(selectedPack) as IPackAction;

                ActionQueueContext context = (this.FindResource("ActionQueueContextDataSource") as ActionQueueContext);
                context.AddAction(delete);

                // The view replaced the selected node, so the selection is set to the action's
                // Change.
                if (delete != null)
                    packList.SelectedPack = delete.Change;
            }
        }
    }
}
