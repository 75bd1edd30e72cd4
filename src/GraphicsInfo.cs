namespace Nucleus
{
	/// <summary>
	/// One entry of DeviceList.AdapterInfo.
	/// </summary>
	public class GraphicsInfo
	{
	}
}
