/*
 * Message and view-model types for a page where a list of items is reordered and marked for
 * deletion. The abstract view model keeps the items and two position lists: RearrangeIndex, giving
 * item positions in display order, and DeleteIndex, giving positions marked for deletion. Setting
 * Items rebuilds both lists from the items. An Editing command fed by a view updates both lists
 * and IsDoneEnabled, and Done and Canceled forward to virtual hooks for a derived page. Page state
 * is written and read in a fixed order, and then a message carrying the same serializer or
 * deserializer goes out through RearrangeDeletePageMessenger so listeners continue at the same
 * stream position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Command;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Sent after the view model has written its own fields, so anything a listener writes follows
    /// them in the stream.
    /// </summary>
    internal class RearrangeDeletePageSavePageStateMessage
    {
        public RearrangeDeletePageSavePageStateMessage(PrimitiveSerializer serializer)
        {
            this.Serializer = serializer;
        }

        public PrimitiveSerializer Serializer { get; private set; }
    }
    
    /// <summary>
    /// Sent after the view model has read its own fields, so a listener reads from where those
    /// fields end.
    /// </summary>
    internal class RearrangeDeletePageRestorePageStateMessage
    {
        public RearrangeDeletePageRestorePageStateMessage(PrimitiveDeserializer deserializer)
        {
            this.Deserializer = deserializer;
        }

        public PrimitiveDeserializer Deserializer { get; private set; }
    }

    /// <summary>
    /// Pairs the save and restore message types for this page's state messenger.
    /// </summary>
    internal class RearrangeDeletePageMessenger : PageStateMessenger<RearrangeDeletePageSavePageStateMessage, RearrangeDeletePageRestorePageStateMessage> { }

    /// <summary>
    /// RearrangeIndex holds item positions in display order, which the Items setter starts as
    /// 0..n-1; DeleteIndex holds positions marked for deletion.
    /// </summary>
    public class RearrangeDeleteEventArgs : EventArgs
    {
        public RearrangeDeleteEventArgs(bool isRearranged, ICollection<int> rearrangeIndex, bool isDeleted, ICollection<int> deleteIndex)
        {
            this.IsRearranged = isRearranged;
            this.RearrangeIndex = rearrangeIndex;
            this.IsDeleted = isDeleted;
            this.DeleteIndex = deleteIndex;
        }

        public bool IsRearranged { get; private set; }

        public ICollection<int> RearrangeIndex { get; private set; }

        public bool IsDeleted { get; private set; }

        public ICollection<int> DeleteIndex { get; private set; }
    }

    /// <summary>
    /// The Items setter reads Selected to build DeleteIndex, so Selected marks an item for
    /// deletion.
    /// </summary>
    public class RearrangeDeletePageItemContext
    {
        public RearrangeDeletePageItemContext(string text)
            : this(text, false, true, null)
        { }

        public RearrangeDeletePageItemContext(string text, bool selected)
            : this(text, selected, true, null)
        { }

        public RearrangeDeletePageItemContext(string text, bool selected, bool enableDeleted)
            : this(text, selected, enableDeleted, null)
        { }

        public RearrangeDeletePageItemContext(string text, bool selected, bool enableDeleted, ImageSource iconSource)
        {
            this.Text = text;
            this.Selected = selected;
            this.EnableDeleted = enableDeleted;
            this.IconSource = iconSource;
        }

        public string Text { get; set; }

        public bool Selected { get; set; }

        public bool EnableDeleted { get; set; }

        public ImageSource IconSource { get; set; }
    }

    /// <summary>
    /// Derived pages set AppName, Title and Items through the protected setters and override the
    /// hooks.
    /// </summary>
    public abstract class RearrangeDeletePageViewModel : PageViewModelBase
    {
        private string appName;
        private string title;
        private List<RearrangeDeletePageItemContext> items;
        private List<int> rearrangeIndex;
        private List<int> deleteIndex;
        private bool isDoneEnabled;

        /// <summary>
        /// Passes the base a path under PAGE_STATE_FILES_DIRECTORY; every subclass uses the same
        /// file name.
        /// </summary>
        protected RearrangeDeletePageViewModel()
            : base(string.Format("{0}\\REARRANGEDELETEPAGE.dat", PageStateManager.PAGE_STATE_FILES_DIRECTORY))
        { }

        /// <summary>
        /// Setters here raise PropertyChanged only when the value really changes.
        /// </summary>
        public string AppName
        {
            get
            {
                return this.appName;
            }

            protected set
            {
                if (value != this.appName)
                {
                    this.appName = value;
                    this.RaisePropertyChanged("AppName");
                }
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            protected set
            {
                if (value != this.title)
                {
                    this.title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The items are copied into a new list, but the change test compares references, so a
        /// different collection with the same items still resets both index lists. For example,
        /// three items with only the second Selected give RearrangeIndex [0,1,2] and DeleteIndex
        /// [1]; null gives an empty list and empty indices.
        /// </summary>
        public ICollection<RearrangeDeletePageItemContext> Items
        {
            get
            {
                return this.items;
            }

            protected set
            {
                if (value != this.items)
                {
                    this.items = new List<RearrangeDeletePageItemContext>();
                    if (value != null)
                    {
                        foreach (RearrangeDeletePageItemContext item in value)
                        {
                            this.items.Add(item);
                        }
                    }
                    this.RaisePropertyChanged("Items");

                    // Also update the indices created by Items
                    List<int> rearrange = new List<int>();
                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; ++i)
                        {
                            rearrange.Add(i);
                        }
                    }
                    this.RearrangeIndex = rearrange;

                    List<int> delete = new List<int>();
                    if (value != null)
                    {
                        int index = 0;
                        foreach (RearrangeDeletePageItemContext item in value)
                        {
                            if (item.Selected)
                            {
                                delete.Add(index);
                            }
                            ++index;
                        }
                    }
                    this.DeleteIndex = delete;
                }
            }
        }

        /// <summary>
        /// Copies the values and raises PropertyChanged only when IsEqualCollection reports a
        /// difference; a null value that differs is stored as an empty list.
        /// </summary>
        public ICollection<int> RearrangeIndex
        {
            get { return this.rearrangeIndex; }

            protected set
            {
                if (!IsEqualCollection(this.rearrangeIndex, value))
                {
                    this.rearrangeIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (int item in value)
                        {
                            this.rearrangeIndex.Add(item);
                        }
                    }
                    this.RaisePropertyChanged("RearrangeIndex");
                }
            }
        }

        /// <summary>
        /// Same copy-and-compare rule as RearrangeIndex.
        /// </summary>
        public ICollection<int> DeleteIndex
        {
            get { return this.deleteIndex; }

            protected set
            {
                if (!IsEqualCollection(this.deleteIndex, value))
                {
                    this.deleteIndex = new List<int>();
                    if (value != null)
                    {
                        foreach (int item in value)
                        {
                            this.deleteIndex.Add(item);
                        }
                    }
                    this.RaisePropertyChanged("DeleteIndex");
                }
            }
        }

        public bool IsDoneEnabled
        {
            get { return this.isDoneEnabled; }

            protected set
            {
                if (value != this.isDoneEnabled)
                {
                    this.isDoneEnabled = value;
                    this.RaisePropertyChanged("IsDoneEnabled");
                }
            }
        }

        /// <summary>
        /// Created in InitProperty, so they stay null until that override runs.
        /// </summary>
        public RelayCommand<RearrangeDeleteEventArgs> Done { get; private set; }
        public RelayCommand Canceled { get; private set; }
        public RelayCommand<RearrangeDeleteEventArgs> Editing { get; private set; }

        // Provide a customized event handler to trigger to extended page.
        protected virtual void OnDone(RearrangeDeleteEventArgs arg) { }

        protected virtual void OnCanceled() { }

        /// <summary>
        /// A virtual function to trigger once there are deletion and/or rearrangement.
        /// </summary>
        protected virtual void OnEditing(RearrangeDeleteEventArgs arg) { }

        #region Overrides

        /// <summary>
        /// Writes the fields directly rather than through the setters, so no PropertyChanged is
        /// raised while resetting.
        /// </summary>
        protected override sealed void InitProperty()
        {
            this.appName = string.Empty;
            this.title = string.Empty;
            this.items = null;
            this.rearrangeIndex = null;
            this.deleteIndex = null;
            this.isDoneEnabled = false;

            this.Done = new RelayCommand<RearrangeDeleteEventArgs>(
                (RearrangeDeleteEventArgs arg) =>
                {
                    this.OnDone(arg);
                });

            this.Canceled = new RelayCommand(() =>
                {
                    this.OnCanceled();
                });

            // A pseudo command for sending all editing information to the views below.
            this.Editing = new RelayCommand<RearrangeDeleteEventArgs>(
                (RearrangeDeleteEventArgs arg) =>
                {
                    this.IsDoneEnabled = (arg.IsRearranged || arg.IsDeleted);
                    this.RearrangeIndex = arg.RearrangeIndex;
                    this.DeleteIndex = arg.DeleteIndex;

                    this.OnEditing(arg);
                });
        }

        /// <summary>
        /// The stream layout is IsDoneEnabled, rearrange count, its indices, delete count, its
        /// indices; for example, true, [2,0,1] and [1] write true,3,2,0,1,1,1.
        /// </summary>
        protected override sealed void OnSavePageState(PrimitiveSerializer serializer)
        {
            serializer.Serialize(this.IsDoneEnabled);

            if (this.RearrangeIndex != null)
            {
                serializer.Serialize(this.RearrangeIndex.Count);
                foreach (int index in this.RearrangeIndex)
                {
                    serializer.Serialize(index);
                }
            }
            else
            {
                // A null list writes count 0, the same as an empty one, so restore always finds a
                // count where it expects one.
                serializer.Serialize(0);
            }

            if (this.DeleteIndex != null)
            {
                serializer.Serialize(this.DeleteIndex.Count);
                foreach (int index in this.DeleteIndex)
                {
                    serializer.Serialize(index);
                }
            }
            else
            {
                serializer.Serialize(0);
            }

            RearrangeDeletePageMessenger.Send(new RearrangeDeletePageSavePageStateMessage(serializer));
        }

        /// <summary>
        /// Reads back in the order OnSavePageState wrote; a count of 0 leaves the items or delete
        /// marks as they were.
        /// </summary>
        protected override sealed void OnRestorePageState(PrimitiveDeserializer deserializer)
        {
            this.IsDoneEnabled = deserializer.DeserializeBoolean();

            int count = deserializer.DeserializeInt();
            if (count > 0)
            {
                List<RearrangeDeletePageItemContext> list = new List<RearrangeDeletePageItemContext>();
                List<int> indice = new List<int>();
                for (int i = 0; i < count; ++i)
                {
                    int index = deserializer.DeserializeInt();
                    // this.items must already hold the items, and each saved index must be a
                    // position within it.
                    var item = this.items.ElementAt(index);

                    // Disable item's delete state before refreshing.
                    item.Selected = false;
                    list.Add(item);
                    indice.Add(index);
                }
                // The Items setter resets RearrangeIndex to 0..n-1 and DeleteIndex to empty
                // because every Selected flag was just cleared, so the saved order has to be set
                // again afterwards. For example, items A,B,C with saved [2,0,1] become C,A,B with
                // RearrangeIndex [2,0,1].
                this.Items = list;
                this.RearrangeIndex = indice;
            }

            count = deserializer.DeserializeInt();
            if (count > 0)
            {
                List<int> indice = new List<int>();
                for (int i = 0; i < count; ++i)
                {
                    int index = deserializer.DeserializeInt();
                    // The index picks a position in the list as reordered above.
                    this.items[index].Selected = true;      // Item with such index enables delete state
                    indice.Add(index);
                }
                this.DeleteIndex = indice;
            }

            // Sent last so listeners read exactly what they wrote after these fields during save.
            RearrangeDeletePageMessenger.Send(new RearrangeDeletePageRestorePageStateMessage(deserializer));
        }

		#endregion
	}
}
