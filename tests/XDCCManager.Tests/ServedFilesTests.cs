/*
 * Drives ServedFilesContext and ActionQueueContext together. Changes made through ViewPacks (move,
 * delete, add file, edit) update the number-sorted view at once and return an IAction, which
 * AddAction files into a single ActionGroup. The tests also show the view following the underlying
 * Packs collection, and null coming back for moves past the ends and for changes to deleted packs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using XDCCManager.Model;
using XDCCManager.Model.Actions;
using XDCCManager.Model.Packs;
using Xunit;

namespace XDCCManager.Tests
{
    public class ServedFilesTests
    {
        /// <summary>
        /// Packs are numbered from 1 in argument order, so the view starts in that order.
        /// </summary>
        private static ServedFilesContext WithPacks(params string[] descriptions)
        {
            var served = new ServedFilesContext();
            for (int i = 0; i < descriptions.Length; i++)
                served.Packs.Add(new Pack { Number = i + 1, Description = descriptions[i] });
            return served;
        }

        /// <summary>
        /// The view is read as IPack nodes, which include the DeletedPack placeholders that stay in
        /// place after a delete.
        /// </summary>
        private static IPack[] Nodes(ServedFilesContext served)
        {
            return ((IEnumerable<IPack>)served.ViewPacks).ToArray();
        }

        private static string[] Descriptions(ServedFilesContext served)
        {
            return Nodes(served).Select(pack => pack.Description).ToArray();
        }

        [Fact]
        public void EditsTheServedListAndQueuesTheActions()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "four.bin"), "1234");
            var served = WithPacks("one", "two", "three");
            var queue = new ActionQueueContext();
            var changes = new List<NotifyCollectionChangedAction>();
            ((INotifyCollectionChanged)served.ViewPacks).CollectionChanged += (sender, e) => changes.Add(e.Action);

            // Setting FolderPath fills Files from the folder, giving the one file written above
            // with its byte size.
            served.FolderPath = folder;
            var file = Assert.Single(served.Files);
            Assert.Equal(4, file.Size);

            // view is a snapshot of nodes. The nodes keep pointing at the same packs after moves,
            // so view[2] is still three.
            IPack[] view = Nodes(served);
            // These calls move three up (one, three, two), delete one, append the file, and then
            // edit the three node; both the delete and the edit leave the node at its position.
            queue.AddAction(served.ViewPacks.MovePack(view[2], MoveDirection.Up));
            queue.AddAction(served.ViewPacks.DeletePack(view[0]));
            queue.AddAction(served.ViewPacks.AddFile(file));
            queue.AddAction(served.ViewPacks.EditPack(view[2], new EditedPack { Description = "THREE", Note = "note" }));

            Assert.Equal(new[] { "one", "THREE", "two", file.Name }, Descriptions(served));
            Assert.IsType<DeletedPack>(Nodes(served)[0]);
            // Four edits raise only three collection events: the delete replaces a node, and the
            // edit raises none.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Move, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Add }, changes);

            var group = Assert.Single(queue.Actions);
            // The group orders actions by kind (creates, edits, moves, then deletes) rather than
            // in the order they were queued.
            Assert.Equal(new[] { typeof(CreateAction), typeof(EditAction), typeof(MoveAction), typeof(DeleteAction) }, group.Actions.Select(action => action.GetType()));
            Assert.All(group.Actions, action => Assert.Equal(StatusText.Queued, action.Status));
            var edit = (IPackAction)group.Actions[1];
            // The edit carries the pack's own number, 3, and the create takes the file name as its
            // description.
            Assert.Equal(3, edit.Change.Number);
            Assert.Equal("note", edit.Change.Note);
            Assert.Equal(file.Name, ((IPackAction)group.Actions[0]).Change.Description);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ViewFollowsPacksAddedRemovedClearedAndLoadedAgain()
        {
            var served = new ServedFilesContext();
            var changes = new List<NotifyCollectionChangedEventArgs>();
            ((INotifyCollectionChanged)served.ViewPacks).CollectionChanged += (sender, e) => changes.Add(e);
            var two = new Pack { Number = 2, Description = "two" };
            var three = new Pack { Number = 3, Description = "three" };

            served.Packs.Add(two);
            served.Packs.Add(three);
            served.Packs.Add(new Pack { Number = 1, Description = "one" });
            Assert.Equal(new[] { "one", "two", "three" }, Descriptions(served));
            // The view sorts by Number, so pack 1 is inserted at index 0, in front of the two
            // packs already present.
            Assert.Equal(new[] { 0, 1, 0 }, changes.Select(e => e.NewStartingIndex));

            // A property change on a pack shows in the view without removing it. Adding and then
            // removing the same pack leaves the view unchanged.
            three.Description = "THREE";
            served.Packs.Remove(two);
            Assert.Equal(new[] { "one", "THREE" }, Descriptions(served));
            served.Packs.Add(two);
            served.Packs.Remove(two);
            Assert.Equal(new[] { "one", "THREE" }, Descriptions(served));

            served.ViewPacks.AddFile(new Model.Files.File { Name = "/files/added.bin", Size = 3 });
            changes.Clear();
            served.Packs.Clear();
            Assert.Empty(Descriptions(served));
            // Clearing Packs also drops the pending file node. The recorded events are two Removes
            // followed by a Reset.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Reset }, changes.Select(e => e.Action));

            served.Packs.Add(new Pack { Number = 2, Description = "added.bin" });
            served.Packs.Add(new Pack { Number = 1, Description = "one" });
            Assert.Equal(new[] { "one", "added.bin" }, Descriptions(served));
            served.ViewPacks.MovePack(Nodes(served)[1], MoveDirection.Up);
            Assert.Equal(new[] { "added.bin", "one" }, Descriptions(served));
        }

        [Fact]
        public void RemovedPackTakesItsDeletedOrEditedNodeOut()
        {
            var served = WithPacks("a", "b", "c");
            IPack[] view = Nodes(served);
            served.ViewPacks.DeletePack(view[0]);
            served.ViewPacks.EditPack(view[2], new EditedPack { Description = "C" });

            // Removing index 2 before index 0 keeps index 0 pointing at a. Each removed pack takes
            // its deleted or edited node out of the view with it.
            served.Packs.RemoveAt(2);
            served.Packs.RemoveAt(0);

            Assert.Equal(new[] { "b" }, Descriptions(served));
            served.Packs.Add(new Pack { Number = 0, Description = "first" });
            Assert.Equal(new[] { "first", "b" }, Descriptions(served));
        }

        [Fact]
        public void MovePackStopsAtTheEnds()
        {
            var served = WithPacks("a", "b", "c", "d");
            IPack[] view = Nodes(served);

            // Moving past either end returns null, so nothing would be queued.
            Assert.Null(served.ViewPacks.MovePack(view[0], MoveDirection.Up));
            Assert.Null(served.ViewPacks.MovePack(view[3], MoveDirection.Down));

            // A count beyond the list moves the pack only as far as the end. The snapshot nodes
            // follow their packs, so view[3] is d and view[0] is a.
            Assert.IsType<MoveAction>(served.ViewPacks.MovePack(view[0], MoveDirection.Down, 10));
            Assert.Equal(new[] { "b", "c", "d", "a" }, Descriptions(served));
            Assert.IsType<MoveAction>(served.ViewPacks.MovePack(view[3], MoveDirection.Up, 2));
            Assert.Equal(new[] { "d", "b", "c", "a" }, Descriptions(served));
            Assert.IsType<MoveAction>(served.ViewPacks.MovePack(view[0], MoveDirection.Up, 10));
            Assert.Equal(new[] { "a", "d", "b", "c" }, Descriptions(served));

            // A count of 0 still returns a MoveAction but leaves the order as it was, while a
            // negative count throws.
            Assert.IsType<MoveAction>(served.ViewPacks.MovePack(view[1], MoveDirection.Up, 0));
            Assert.Equal(new[] { "a", "d", "b", "c" }, Descriptions(served));
            Assert.Throws<ArgumentOutOfRangeException>(() => served.ViewPacks.MovePack(view[1], MoveDirection.Down, -1));
        }

        [Fact]
        public void DeletedPackIsNotChangedAgain()
        {
            var served = WithPacks("a", "b", "c");
            var queue = new ActionQueueContext();
            IPack deleted = ((IPackAction)served.ViewPacks.DeletePack(Nodes(served)[1])).Change;

            Assert.Equal(1, deleted.Number);
            Assert.Equal("b", deleted.Description);
            // The Change of the delete action counts as deleted, so deleting, editing or moving it
            // again returns null.
            Assert.Null(served.ViewPacks.DeletePack(deleted));
            Assert.Null(served.ViewPacks.EditPack(deleted, new EditedPack()));
            Assert.Null(served.ViewPacks.MovePack(deleted, MoveDirection.Down));
            // AddAction ignores null, so a refused call's result can be passed straight through.
            queue.AddAction(null);
            Assert.Empty(queue.Actions);
        }

        [Fact]
        public void ActionsKeepTheirOrderWithinTheGroup()
        {
            var served = WithPacks("a", "b", "c");
            var queue = new ActionQueueContext();
            IPack[] view = Nodes(served);
            IAction firstMove = served.ViewPacks.MovePack(view[2], MoveDirection.Up);
            IAction delete = served.ViewPacks.DeletePack(view[0]);
            IAction secondMove = served.ViewPacks.MovePack(view[2], MoveDirection.Up);
            IAction edit = served.ViewPacks.EditPack(view[1], new EditedPack { Description = "B" });
            var firstActions = new List<IAction>();

            queue.AddAction(firstMove);
            queue.Actions[0].PropertyChanged += (sender, e) => firstActions.Add(((ActionGroup)sender).FirstAction);
            queue.AddAction(delete);
            queue.AddAction(secondMove);
            queue.AddAction(edit);

            // Moves keep their queue order among themselves, while the edit goes first and the
            // delete last.
            Assert.Equal(new[] { edit, firstMove, secondMove, delete }, queue.Actions[0].Actions);
            // The handler recorded FirstAction only when it changed: once when the edit was queued
            // and once when it was removed, but not for the delete or the second move.
            Assert.Equal(new[] { edit }, firstActions);
            queue.Actions[0].Actions.Remove(edit);
            Assert.Equal(new[] { edit, firstMove }, firstActions);
        }
    }
}
