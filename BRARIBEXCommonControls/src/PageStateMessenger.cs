/*
 * Routes save and restore messages between views through one Messenger per pair of message types,
 * since each closed generic type gets its own static fields. One recipient is tracked for each
 * message type, and registering a new one unregisters the tracked one first, so handlers from
 * earlier pages do not pile up.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace BRARIBEX.Common.Controls {
	/// <summary>
	/// Cross view messenger for save/restore view state
	/// </summary>
	class PageStateMessenger<TSaveMessage, TRestoreMessage> {
		protected static Messenger messenger = new Messenger( );

		/// <summary>
		/// Only the old recipient's TSaveMessage handlers go; any restore handler it registered
		/// stays.
		/// </summary>
		public static void Register( object recipient, Action<TSaveMessage> action ) {
			if( null != saveRecipient ) {
				messenger.Unregister<TSaveMessage>( saveRecipient );
				saveRecipient = null;
			}

			messenger.Register<TSaveMessage>( recipient, action );
			saveRecipient = recipient;
		}

		public static void Register( object recipient, Action<TRestoreMessage> action ) {
			if( null != restoreRecipient ) {
				messenger.Unregister<TRestoreMessage>( restoreRecipient );
				restoreRecipient = null;
			}

			messenger.Register<TRestoreMessage>( recipient, action );
			restoreRecipient = recipient;
		}

		public static void Register( object recipient, Action<TSaveMessage> saveAction, Action<TRestoreMessage> restoreAction ) {
			Register( recipient, saveAction );
			Register( recipient, restoreAction );
		}

		/// <summary>
		/// Removes both handler kinds, but forgets the recipient only where it is the tracked one,
		/// so unregistering a stale page leaves the current page's tracking intact.
		/// </summary>
		public static void Unregister( object recipient ) {
			messenger.Unregister<TSaveMessage>( recipient );
			messenger.Unregister<TRestoreMessage>( recipient );
			if( recipient == saveRecipient ) {
				saveRecipient = null;
			}
			if( recipient == restoreRecipient ) {
				restoreRecipient = null;
			}
		}

		public static void Send( TSaveMessage message ) {
			messenger.Send<TSaveMessage>( message );
		}

		public static void Send( TRestoreMessage message ) {
			messenger.Send<TRestoreMessage>( message );
		}

		private static object saveRecipient = null;
		private static object restoreRecipient = null;
	}
}
