/*
 * Keeps edits to a list box's ObservableCollection<T> items source from landing while the user
 * scrolls. Each public edit builds a small action object, which runs at once when the list box is
 * not scrolling and otherwise joins actionCache. Init must run first, once the list box's template
 * is in the visual tree, so GetScrollViewer can hook the ScrollStates visual state group. Its
 * Scrolling and NotScrolling states set isScrolling and trigger FlushCachedAction, which replays
 * queued actions in order and raises OnCacheFlushed. BeginAddItem, AddItem and EndAddItem batch
 * additions into the same cache, and failures are logged through DebugUtil rather than thrown.
 */
using System;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using BRARIBEX.Common.Controls.Utils;

namespace BRARIBEX.Common.Controls {
	/// <summary>
	/// Save the actions when user is scrolling the listbox.
	/// When the scrolling end then excute the cache of actions.
	/// </summary>
	public class SmoothListBoxWrapper<T> {
		#region Constructor, Initiation
		public SmoothListBoxWrapper() {}
		
		/// <summary>
		/// A null argument leaves wrappedListBox unset, so every later call that checks it logs and
		/// returns.
		/// </summary>
		public void Init( ListBox userListBox ) {
			if( null == userListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][Init] userListBox is null" );
				return;
			}
			
			try {
				wrappedListBox = userListBox;
				GetScrollViewer( wrappedListBox );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][Init] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		#endregion
		
		#region public actions
		/// <summary>
		/// Unlike AddItem, this needs no open batch: the item is appended now, or waits in
		/// actionCache if a scroll is under way.
		/// </summary>
		public void AddItemAndUpdate( T item ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][AddItemAndUpdate] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][AddItemAndUpdate] pageCollection is null" );
				return;
			}
			
			try {
				AddItemAction action = new AddItemAction( item );
				
				// The scroll state decides between acting now and queuing; the other edit methods
				// make the same choice.
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][AddItemAndUpdate] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		/// <summary>
		/// Opens a batch. AddItem only queues while the batch is open, and the NotScrolling handler
		/// holds off its flush until EndAddItem closes it.
		/// </summary>
		public void BeginAddItem( ) {
			isStartAdd = true;
		}
		
		/// <summary>
		/// Always queues, even when not scrolling, so batched items stay hidden until EndAddItem or
		/// a flush runs. Calls made outside a batch are dropped without logging.
		/// </summary>
		public void AddItem( T item ) {
			if( !isStartAdd ) {
				return;
			}
			
			try {
				actionCache.Add( new AddItemAction( item ) );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][AddItem] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		/// <summary>
		/// Flushes the whole cache now unless scrolling, in which case the items wait for the
		/// NotScrolling flush. If a scroll ended during the batch, that handler skipped its flush
		/// and cleared isScrolling, so this call does the flush.
		/// </summary>
		public void EndAddItem( ) {
			if( !isStartAdd ) {
				return;
			}
			
			if( !isScrolling ) FlushCachedAction( );
			isStartAdd = false;
		}
		
		/// <summary>
		/// The index is fixed at call time. If it is queued behind other actions, it may point at a
		/// different item or out of range by the time it runs; an out-of-range index is logged and
		/// skipped.
		/// </summary>
		public void RemoveItem( int index ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByIndex] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByIndex] pageCollection is null" );
				return;
			}
			
			try {
				RemoveItemAction action = new RemoveItemAction( index );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByIndex] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		public void RemoveItem( T item ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByitem] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByitem] pageCollection is null" );
				return;
			}
			
			// The item's index is looked up again when the action runs, so queued removes or
			// inserts ahead of this one cannot shift which item it hits.
			int index = pageCollection.IndexOf( item );
			// A missing item is rejected now, before anything is queued; an item that vanishes
			// later is handled when the action runs.
			if( -1 == index ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByitem] item not found" );
				return;
			}
			
			try {
				IListBoxAction action = new ItemIndexAction( item, i => new RemoveItemAction( i ) );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][RemoveItemByitem] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		/// <summary>
		/// index may equal Count to append: with 3 items, 3 adds at the end, while 4 or -1 is
		/// logged and skipped when the action runs.
		/// </summary>
		public void InsertItem( int index, T item ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItem] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItem] pageCollection is null" );
				return;
			}
			
			try {
				InsertItemAction action = new InsertItemAction( index, item );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItem] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		public void InsertItem( T targetItem, T insertItem ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItemByItem] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItemByItem] pageCollection is null" );
				return;
			}
			
			// The new item goes before targetItem, at its index when the action runs.
			int index = pageCollection.IndexOf( targetItem );
			if( -1 == index ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItemByItem] item not found" );
				return;
			}
			
			try {
				IListBoxAction action = new ItemIndexAction( targetItem, i => new InsertItemAction( i, insertItem ) );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][InsertItemByItem] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		/// <summary>
		/// The sequence is kept as given and enumerated only when the action runs, so a queued
		/// SetItems takes whatever the sequence yields at flush time.
		/// </summary>
		public void SetItems( IEnumerable<T> items ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetItems] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetItems] pageCollection is null" );
				return;
			}
			
			try {
				SetItemsAction action = new SetItemsAction( items );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetItems] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		/// <summary>
		/// Selection goes through listBox.SelectedIndex rather than the collection, and is checked
		/// against the collection's count when the action runs.
		/// </summary>
		public void SetSelectionIndex( int index ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] pageCollection is null" );
				return;
			}
			
			try {
				SetSelectionIndexAction action = new SetSelectionIndexAction( index );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		public void SetSelectionIndex( T item ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] pageCollection is null" );
				return;
			}
			
			// Uses the item's index when the action runs, after any queued actions before it.
			int index = pageCollection.IndexOf( item );
			if( -1 == index ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] item not found" );
				return;
			}
			
			try {
				IListBoxAction action = new ItemIndexAction( item, i => new SetSelectionIndexAction( i ) );
				
				if( !isScrolling ) action.Act( wrappedListBox, pageCollection );
				else actionCache.Add( action );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndex] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		#endregion
		
		#region private actions
		/// <summary>
		/// Actions receive the list box and collection only when they run, so a queued action sees
		/// the collection as the earlier actions left it.
		/// </summary>
		private interface IListBoxAction {
			void Act( ListBox listBox, ObservableCollection<T> pageCollection );
		}
		
		private class AddItemAction : IListBoxAction {
			private T item;
			
			public AddItemAction( T addItem ) {
				item = addItem;
			}
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				// Null items are skipped; for a value-type T this test is never true.
				if( null == item ) {
					DebugUtil.LogError( "[ListBoxWrapper][AddItemAction] invalid item" );
					return;
				}
				
				pageCollection.Add( item );
			}
		}
		
		private class RemoveItemAction : IListBoxAction {
			private int index;
			
			public RemoveItemAction( int removeIndex ) {
				index = removeIndex;
			}
			
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				// The valid range is 0 to Count - 1. Out-of-range indexes are logged and skipped,
				// including the -1 that ItemIndexAction passes for a missing item.
				if( index >= pageCollection.Count || index < 0 ) {
					DebugUtil.LogError( "[ListBoxWrapper][RemoveItemAction] index({0}) was outside the bounds of the array", index );
					return;
				}
				
				pageCollection.RemoveAt( index );
			}
		}
		
		private class InsertItemAction : IListBoxAction {
			private int index;
			private T item;
			
			public InsertItemAction( int insertIndex, T insertItem ) {
				index = insertIndex;
				item = insertItem;
			}
			
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				// Unlike remove, this bound allows index == Count, which appends.
				if( index > pageCollection.Count || index < 0 ) {
					DebugUtil.LogError( "[ListBoxWrapper][InsertItemAction] index({0}) was outside the bounds of the array", index );
					return;
				}
				if( null == item ) {
					DebugUtil.LogError( "[ListBoxWrapper][InsertItemAction] invalid item" );
					return;
				}
				
				pageCollection.Insert( index, item );
			}
		}
		
		private class SetItemsAction : IListBoxAction {
			private IEnumerable<T> items;
			
			public SetItemsAction( IEnumerable<T> newItems ) {
				items = newItems;
			}
			
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				if( null == items ) {
					DebugUtil.LogError( "[ListBoxWrapper][SetItemsAction] invalid items" );
					return;
				}
				
				// Old items are dropped before the new ones are added, so an empty sequence leaves
				// the collection empty.
				pageCollection.Clear( );
				foreach( T item in items ) {
					pageCollection.Add( item );
				}
			}
		}
		
		/// <summary>
		/// Runs an index action at the item's index as it is when the action runs; an item gone by
		/// then gives -1, which the index action logs and skips.
		/// </summary>
		private class ItemIndexAction : IListBoxAction {
			private T item;
			private Func<int, IListBoxAction> indexAction;
			
			public ItemIndexAction( T targetItem, Func<int, IListBoxAction> newIndexAction ) {
				item = targetItem;
				indexAction = newIndexAction;
			}
			
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				// IndexOf finds the first equal item, so when there are duplicates the first match
				// is the one acted on.
				indexAction( pageCollection.IndexOf( item ) ).Act( listBox, pageCollection );
			}
		}
		
		private class SetSelectionIndexAction : IListBoxAction {
			private int index;
			
			public SetSelectionIndexAction( int selectionIndex ) {
				index = selectionIndex;
			}
			
			public void Act( ListBox listBox, ObservableCollection<T> pageCollection ) {
				if( index >= pageCollection.Count || index < 0 ) {
					DebugUtil.LogError( "[ListBoxWrapper][SetSelectionIndexAction] index({0}) was outside the bounds of the array", index );
					return;
				}
				
				listBox.SelectedIndex = index;
			}
		}

		// Event to indicate that cached action(s) just flushed.
		public delegate void CacheFlushedHandler( );
		/// <summary>
		/// Raised only after a flush that had queued actions and ran them all without an exception
		/// escaping. An exception from a handler is logged on its own.
		/// </summary>
		public event CacheFlushedHandler OnCacheFlushed;
		// Flush cached action
		public void FlushCachedAction( ) {
			// Replays queued actions in the order they were added, against the collection as it
			// stands now.
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][FlushCachedAction] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][FlushCachedAction] pageCollection is null" );
				return;
			}
			
			// An empty cache returns without raising OnCacheFlushed.
			if( actionCache.Count <= 0 ) {
				DebugUtil.LogInfo( "[ListBoxWrapper][FlushCachedAction] action cache is empty" );
				return;
			}
			
			try {
				foreach( IListBoxAction item in actionCache ) {
					// Null entries are skipped rather than stopping the replay.
					if( null == item ) {
						DebugUtil.LogInfo( "[ListBoxWrapper][FlushCachedAction] item in actionCache is null" );
						continue;
					}
					
					item.Act( wrappedListBox, pageCollection );
				}
				
				// The cache is cleared only after every action has run, and then the event fires.
				// When the flush comes from the NotScrolling handler, isScrolling is still true
				// here, so edits made by an OnCacheFlushed handler are queued until the next
				// flush.
				actionCache.Clear( );
				if( null != OnCacheFlushed ) {
					try {
						OnCacheFlushed( );
					} catch( Exception ex ) {
						DebugUtil.LogError( "[ListBoxWrapper][FlushCachedAction][OnCacheFlushed] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
					}
				}
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][FlushCachedAction] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		#endregion

		#region Scroll Methods
		// Scroll to the top of the first item in the items source collection
		public void ScrollToTop( ) {
			// Scroll calls act at once and are never queued, even mid-scroll; an empty collection
			// is logged as a warning.
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToTop] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToTop] pageCollection is null" );
				return;
			}
			
			if( pageCollection.Count <= 0 ) {
				DebugUtil.LogWarning( "[ListBoxWrapper][ScrollToTop] pageCollection is empty" );
				return;
			}
			
			try {
				wrappedListBox.ScrollIntoView( pageCollection[ 0 ] );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToTop] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		
		// Scroll to the item which the index is specified
		public void ScrollToItem( int index ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToItem] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToItem] pageCollection is null" );
				return;
			}
			
			// The valid range is 0 to Count - 1.
			if( index < 0 || index >= pageCollection.Count ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToItem] invalid index" );
				return;
			}
			
			try {
				wrappedListBox.ScrollIntoView( pageCollection[ index ] );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToItem] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}

		// Scroll to the bottom of the last item in the items source collection
		public void ScrollToBottom( ) {
			if( null == wrappedListBox ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToBottom] wrappedListBox is null" );
				return;
			}
			
			ObservableCollection<T> pageCollection = GetPageCollection( );
			if( null == pageCollection ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToBottom] pageCollection is null" );
				return;
			}
			
			if( pageCollection.Count <= 0 ) {
				DebugUtil.LogWarning( "[ListBoxWrapper][ScrollToBottom] pageCollection is empty" );
				return;
			}
			
			try {
				wrappedListBox.ScrollIntoView( pageCollection[ pageCollection.Count - 1 ] );
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][ScrollToBottom] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
		}
		#endregion
		
		#region private member functions
		/// <summary>
		/// Expects the list box template to be built: its first visual child must be a ScrollViewer
		/// whose first child carries the ScrollStates group. The flag is set before the tree is
		/// inspected, so later calls return at once even when this attempt found nothing to hook.
		/// </summary>
		private void GetScrollViewer( ListBox UserListBox ) {
			if( alreadyHookedScrollEvents ) return;
			alreadyHookedScrollEvents = true;

			if( 0 >= VisualTreeHelper.GetChildrenCount( UserListBox ) ) {
				DebugUtil.LogWarning( "[ListBoxWrapper][GetScrollViewer] Children count is 0" );
				return;
			}
			
			var scrollViewer = VisualTreeHelper.GetChild( UserListBox, 0 ) as ScrollViewer;
			if( null == scrollViewer ) {
				DebugUtil.LogWarning( "[ListBoxWrapper][GetScrollViewer] Can't get ScrollViewer" );
				return;
			}
			
			var child = VisualTreeHelper.GetChild( scrollViewer, 0 ) as FrameworkElement;
			if( null == child ) {
				DebugUtil.LogWarning( "[ListBoxWrapper][GetScrollViewer] Can't get Visual States" );
				return;
			}
			
			var group = FindVisualState( child, "ScrollStates" );
			if( null != group ) {
				group.CurrentStateChanging += group_CurrentStateChanging;
				group.CurrentStateChanged += group_CurrentStateChanged;
			}
		}
		
		/// <summary>
		/// Returns the first group on element with the given name, or null when none matches or the
		/// walk throws.
		/// </summary>
		private VisualStateGroup FindVisualState( FrameworkElement element, string name ) {
			if( null == element ) return null;
			System.Collections.IList groups = VisualStateManager.GetVisualStateGroups( element );
			try {
				foreach( VisualStateGroup group in groups ) {
					if ( null != group && group.Name == name ) {
						return group;
					}
				}
			} catch( Exception ex ) {
				DebugUtil.LogError( "[ListBoxWrapper][FindVisualState] exception raised: {0}, {1}", ex.Message, ex.StackTrace );
			}
			
			return null;
		}
		/// <summary>
		/// isScrolling is set while the state is still changing to Scrolling, so edits that arrive
		/// from then on are queued.
		/// </summary>
		private void group_CurrentStateChanging( object sender, VisualStateChangedEventArgs e ) {
			if( "Scrolling" == e.NewState.Name ) {
				isScrolling = true;
			}
		}

		/// <summary>
		/// On NotScrolling the cache is flushed unless a batch is open, and isScrolling is cleared
		/// only after the flush. An open batch is flushed by EndAddItem instead.
		/// </summary>
		private void group_CurrentStateChanged( object sender, VisualStateChangedEventArgs e ) {
			if( "NotScrolling" == e.NewState.Name ) {
				if( !isStartAdd )
					FlushCachedAction( );
				isScrolling = false;
			}
		}

		/// <summary>
		/// The as cast gives null when ItemsSource is unset or is not an
		/// ObservableCollection&lt;T&gt;, and the methods that check the result then log and
		/// return.
		/// </summary>
		private ObservableCollection<T> GetPageCollection( ) {
			return wrappedListBox.ItemsSource as ObservableCollection<T>;
		}		
		#endregion
		
		#region local variables
		private ListBox wrappedListBox = null;
		/// <summary>
		/// Queued actions in call order, replayed and cleared by FlushCachedAction.
		/// </summary>
		private List<IListBoxAction> actionCache = new List<IListBoxAction>( );
		private bool alreadyHookedScrollEvents = false;
		/// <summary>
		/// True between BeginAddItem and EndAddItem.
		/// </summary>
		private bool isStartAdd = false;
		/// <summary>
		/// Set when scrolling begins and cleared after the NotScrolling flush.
		/// </summary>
		private bool isScrolling = false;
		#endregion
	}
}
