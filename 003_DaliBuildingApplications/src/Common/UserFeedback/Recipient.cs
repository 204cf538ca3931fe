/*
 * Holds one mail recipient: an address, an optional display name, and a recipient kind that
 * defaults to To. It converts itself into the MAPI interop record that RecipientCollection
 * marshals into unmanaged memory.
 */
namespace DaliBuilding.Applications.Common.UserFeedback {
	public class Recipient {
		public string Address;
		public string DisplayName;
		public MapiMailMessage.RecipientType RecipientType = MapiMailMessage.RecipientType.To;

		public Recipient(string address) {
			this.Address = address;
		}
		public Recipient(string address, string displayName) {
			this.Address = address;
			this.DisplayName = displayName;
		}
		public Recipient(string address, MapiMailMessage.RecipientType recipientType) {
			this.Address = address;
			RecipientType = recipientType;
		}
		public Recipient(string address, string displayName, MapiMailMessage.RecipientType recipientType) {
			this.Address = address;
			this.DisplayName = displayName;
			RecipientType = recipientType;
		}

		/// <summary>
		/// With no display name, the address goes into Name and Address is left unset. Otherwise
		/// Name carries the display name and Address the address. RecipientClass is the enum's
		/// integer value.
		/// </summary>
		internal MapiMailMessage.MAPIHelperInterop.MapiRecipDesc GetInteropRepresentation() {
			MapiMailMessage.MAPIHelperInterop.MapiRecipDesc interop = new MapiMailMessage.MAPIHelperInterop.MapiRecipDesc();
			if (DisplayName == null) {
				interop.Name = Address;
			} else {
				interop.Name = DisplayName;
				interop.Address = Address;
			}
			interop.RecipientClass = (int)RecipientType;
			return interop;
		}
	}
}
