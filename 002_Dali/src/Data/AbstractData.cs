namespace Dali.Data
{
	/// <summary>
	/// A stored record that saves itself (a device is saved through it after its model changed,
	/// SetDeviceViewModel).
	/// </summary>
	public abstract class AbstractData
	{
		public abstract bool Save();
	}
}
