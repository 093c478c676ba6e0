/*
 * Supplies the shared state and commands for a page where the user ticks rows of a list for
 * deletion, together with the small message and argument types it uses. DeletePageItemContext
 * holds one row. DeletePageViewModel keeps the rows, the ticked indices and whether Done is
 * enabled, and raises a change notification for each. The view reports ticks through the Editing
 * command, whose arguments update IsDoneEnabled and DeleteIndex before the OnEditing hook runs;
 * Done and Canceled only forward to their hooks. Saving writes the view model's own fields and
 * then sends a message carrying the same serializer, and restoring reads them back in that order
 * before passing the deserializer on.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Carries the serializer after the view model has written its own fields to it, so receivers
    /// of DeletePageMessenger append their state behind those fields.
    /// </summary>
    class DeletePageSavePageStateMessage
    {
        public DeletePageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            Serializer = serializer;
        }
        public PrimitiveSerializer Serializer { get; private set; }
    }

    /// <summary>
    /// Carries the deserializer after the view model has read its own fields, so receivers read
    /// their state from the position that follows.
    /// </summary>
    class DeletePageRestorePageStateMessage
    {
        public DeletePageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            Deserializer = deserializer;
        }
        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Ties PageStateMessenger to this page's two message types; the view model sends through it by
    /// type name, not through an instance.
    /// </summary>
    class DeletePageMessenger : PageStateMessenger<DeletePageSavePageStateMessage, DeletePageRestorePageStateMessage>
    {
        public DeletePageMessenger() : base() { }
    }

    /// <summary>
    /// Editing copies IsDeleted into IsDoneEnabled and DeleteIndex into the view model's
    /// DeleteIndex; Done hands the same type to OnDone unchanged.
    /// </summary>
    public class DeleteEventArgs : EventArgs
    {
        public DeleteEventArgs(bool isDeleted, ICollection<int> deleteIndex)
        {
            IsDeleted = isDeleted;
            DeleteIndex = deleteIndex;
        }

        public bool IsDeleted { get; private set; }

        public ICollection<int> DeleteIndex { get; private set; }
    }

    /// <summary>
    /// One row of the list. Selected is the tick that the Items setter and the restore step read to
    /// build DeleteIndex. The class raises no change events itself.
    /// </summary>
    public class DeletePageItemContext
    {
        public DeletePageItemContext(string text) : this(text, null, false) { }

        public DeletePageItemContext(string text, string subText) : this(text, subText, false) { }

        public DeletePageItemContext(string text, string subText, bool selected)
        {
            Text = text;
            SubText = subText;
            Selected = selected;
        }

        public string Text { get; set; }

        public bool Selected { get; set; }

        public string SubText { get; set; }

        /// <summary>
        /// Computed from SubText on each read, so a row built with the one-argument constructor,
        /// whose SubText is null, reports false.
        /// </summary>
        public bool IsSubTextVisible { get { return !string.IsNullOrEmpty(SubText); } }
    }

    /// <summary>
    /// InitProperty, OnSavePageState and OnRestorePageState are sealed, so subclasses cannot change
    /// the command wiring or the stored layout; they fill AppName, Title and Items and react
    /// through the three virtual hooks.
    /// </summary>
    public abstract class DeletePageViewModel : PageViewModelBase
    {
        private readonly string PAGE_STATE_FILE =
            string.Format("{0}\\DELETEPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY);

        private string appName;
        private string title;
        private IList<DeletePageItemContext> items;
        private IList<int> deleteIndex;
        private bool isDoneEnabled;

        /// <summary>
        /// Passes the base class the page-state file path, built from PageStateManager's directory.
        /// </summary>
        protected DeletePageViewModel() : base(string.Format("{0}\\DELETEPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY)) { }

        public string AppName
        {
            get
            {
                return appName;
            }
            protected set
            {
                if (value != appName)
                {
                    appName = value;
                    RaisePropertyChanged("AppName");
                }
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            protected set
            {
                if (value != title)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The setter copies the given rows into a new list and derives DeleteIndex from their
        /// Selected flags. Because the stored list is a copy, passing back the instance the getter
        /// returned is ignored by the reference check, while any other collection replaces the
        /// rows, even one with equal contents. Example: rows with Selected false, true, true give
        /// DeleteIndex 1, 2.
        /// </summary>
        public ICollection<DeletePageItemContext> Items {
            get
            {
                return items;
            }
            protected set
            {
                if (value != items)
                {
                    items = new List<DeletePageItemContext>();

                    if (value != null)
                        foreach (var item in value) items.Add(item);

                    // Items is announced before DeleteIndex changes, so listeners of DeleteIndex
                    // already see the new rows.
                    RaisePropertyChanged("Items");

                    var newDeleteIndex = new List<int>();
                    if (value != null)
                    {
                        var index = 0;
                        foreach (var item in value)
                        {
                            if (item.Selected)
                                newDeleteIndex.Add(index);

                            index++;
                        }
                    }
                    DeleteIndex = newDeleteIndex;
                }
            }
        }

        public ICollection<int> DeleteIndex
        {
            get
            {
                return deleteIndex;
            }
            // Stores a copy only when IsEqualCollection reports a difference, so equal contents
            // raise no notification. A null value stores an empty list, not null.
            protected set
            {
                if (false == IsEqualCollection(deleteIndex, value))
                {
                    deleteIndex = new List<int>();

                    if (value != null)
                        foreach (var index in value) deleteIndex.Add(index);

                    RaisePropertyChanged("DeleteIndex");
                }
            }
        }

        public bool IsDoneEnabled
        {
            get
            {
                return isDoneEnabled;
            }
            protected set
            {
                if (isDoneEnabled != value)
                {
                    isDoneEnabled = value;
                    RaisePropertyChanged("IsDoneEnabled");
                }
            }
        }

        public RelayCommand<DeleteEventArgs> Done { get; private set; }

        public RelayCommand Canceled { get; private set; }

        public RelayCommand<DeleteEventArgs> Editing { get; private set; }

        protected virtual void OnDone(DeleteEventArgs arg) { }

        protected virtual void OnCanceled() { }

        protected virtual void OnEditing(DeleteEventArgs arg) { }

        /// <summary>
        /// Sets the fields directly, without change notifications, and creates the three commands.
        /// </summary>
        protected override sealed void InitProperty()
        {
            appName = string.Empty;
            title = string.Empty;
            items = null;
            deleteIndex = null;
            isDoneEnabled = false;

            Done = new RelayCommand<DeleteEventArgs>(arg => { OnDone(arg); });
            Canceled = new RelayCommand(() => { OnCanceled(); });
            // IsDoneEnabled and DeleteIndex are updated before OnEditing, so a subclass hook reads
            // the new values.
            Editing = new RelayCommand<DeleteEventArgs>(arg => {
                IsDoneEnabled = arg.IsDeleted;
                DeleteIndex = arg.DeleteIndex;
                OnEditing(arg);
            });
        }

        /// <summary>
        /// Writes IsDoneEnabled, then a count, then that many indices; a null DeleteIndex is
        /// written as a count of 0. Example: Done enabled with indices 1 and 4 writes true, 2, 1,
        /// 4. OnRestorePageState must read in exactly this order.
        /// </summary>
        protected override sealed void OnSavePageState(PrimitiveSerializer serializer)
        {
            serializer.Serialize(IsDoneEnabled);

            if (DeleteIndex != null)
            {
                serializer.Serialize(DeleteIndex.Count);
                foreach (var index in DeleteIndex)
                    serializer.Serialize(index);
            }
            else
            {
                serializer.Serialize(0);
            }

            DeletePageMessenger.Send(new DeletePageSavePageStateMessage(serializer));
        }

        protected override sealed void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            // Read in the same order OnSavePageState wrote.
            IsDoneEnabled = deserializer.DeserializeBoolean();

            // Selections are restored only if Items was set before this runs. The count and the
            // indices are read either way, so the receivers of the message start at their values.
            var deleteCount = deserializer.DeserializeInt();
            if (items != null)
            {
                // Every flag is cleared first, so only the saved indices end up selected, and a
                // saved empty selection empties DeleteIndex.
                foreach (var item in items) item.Selected = false;
                var newDeleteIndex = new List<int>();
                // Example: saved indices 0 and 3 with two rows now ticks row 0 only and sets
                // DeleteIndex to 0.
                if (deleteCount > 0)
                {
                    for (var i = 0; i < deleteCount; i++)
                    {
                        var index = deserializer.DeserializeInt();
                        // An index past the end of the current Items (the list shrank since the
                        // save) is dropped, so only rows that still exist are ticked.
                        if (index >= items.Count) continue;
                        items[index].Selected = true;
                        newDeleteIndex.Add(index);
                    }
                }
                DeleteIndex = newDeleteIndex;
            }
            else
            {
                // The indices are still consumed so that the deserializer's position matches the
                // one the save left for the message receivers.
                for (var i = 0; i < deleteCount; i++) deserializer.DeserializeInt();
            }

            DeletePageMessenger.Send(new DeletePageRestorePageStateMessage(deserializer));
        }
    }
}
