/*
 * Holds one group's status, identified by site, controller and group code, with its state flags
 * and a timer count. It has no logic and is marked as a data contract for serialization.
 */
namespace Dali.Data.Compact
{

	/// <summary>
	/// A group's status.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class GroupStatus
	{
		/// <summary>
		/// Only members marked DataMember are written or read by the data contract serializer, so a
		/// new property without this attribute is left out.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int SiteId { get; set; }
		[System.Runtime.Serialization.DataMember]
		public int ControllerId { get; set; }
		[System.Runtime.Serialization.DataMember]
		public string GroupCode { get; set; }
		[System.Runtime.Serialization.DataMember]
		public bool Enabled { get; set; }
		[System.Runtime.Serialization.DataMember]
		public bool IsOn { get; set; }
		[System.Runtime.Serialization.DataMember]
		public bool IsOverriden { get; set; }
		[System.Runtime.Serialization.DataMember]
		public bool IsOccupied { get; set; }
		[System.Runtime.Serialization.DataMember]
		public int TimerElapsed { get; set; }
	}
}
