/*
 * A typed list of Recipient objects, plus a nested disposable struct that lays their MAPI records
 * out back to back in unmanaged memory. Every Add overload builds a Recipient and funnels it into
 * List.Add. GetInteropRepresentation snapshots the current recipients into a new block whose
 * Handle can be handed to native code. The caller must Dispose that block once finished with it.
 */
using System.Collections;
using System;
using System.Runtime.InteropServices;

namespace DaliBuilding.Applications.Common.UserFeedback {
	public class RecipientCollection : CollectionBase {
		public Recipient this[int index] {
			get {
				return (Recipient)(List[index]);
			}
		}

		public void Add(Recipient value) {
			List.Add(value);
		}
		public void Add(string address)
		{
			Add(new Recipient(address));
		}
		public void Add(string address, string displayName)
		{
			Add(new Recipient(address, displayName));
		}
		public void Add(string address, MapiMailMessage.RecipientType recipientType)
		{
			Add(new Recipient(address, recipientType));
		}
		public void Add(string address, string displayName, MapiMailMessage.RecipientType recipientType)
		{
			Add(new Recipient(address, displayName, recipientType));
		}
		internal InteropRecipientCollection GetInteropRepresentation() {
			return new InteropRecipientCollection(this);
		}

		internal struct InteropRecipientCollection : IDisposable {
			private int _count;
			private IntPtr _handle;

			/// <summary>
			/// Allocates count times the record size, then writes each recipient's record in order,
			/// stepping the pointer by one record size each time. For example, three recipients
			/// fill one block holding three consecutive records. With no recipients, nothing is
			/// allocated and Handle stays IntPtr.Zero.
			/// </summary>
			public InteropRecipientCollection(RecipientCollection outer) {
				this._count = outer.Count;
				if (this._count == 0)
				{
					this._handle = IntPtr.Zero;
				}
				else
				{
					int size = Marshal.SizeOf(typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc));
					this._handle = Marshal.AllocHGlobal(this._count * size);
					long ptr = (long)this._handle;
					foreach (Recipient r in outer)
					{
						MapiMailMessage.MAPIHelperInterop.MapiRecipDesc interop = r.GetInteropRepresentation();
						Marshal.StructureToPtr(interop, (IntPtr)ptr, false);
						ptr += size;
					}
				}
			}

			public IntPtr Handle
			{
				get { return this._handle; }
			}

			/// <summary>
			/// DestroyStructure releases what the marshaller allocated inside each record before
			/// the block itself is freed. Zeroing the handle and count makes a second Dispose on
			/// the same instance do nothing.
			/// </summary>
			public void Dispose()
			{
				if (this._handle != IntPtr.Zero)
				{
					Type mapiRecipDescType = typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc);
					int size = Marshal.SizeOf(mapiRecipDescType);
					long ptr = (long)this._handle;
					for (int i = 0; i < this._count; i++)
					{
						Marshal.DestroyStructure((IntPtr)ptr, mapiRecipDescType);
						ptr += size;
					}
					Marshal.FreeHGlobal(this._handle);
					this._handle = IntPtr.Zero;
					this._count = 0;
				}
			}
		}
	}
}
