/*
 * Holds a connection state, -1 until assigned, and a name.
 */
namespace IPCLib
{
	public class CConnectionInfo
	{
		public int state = -1;
		public string name = "";
	}
}
