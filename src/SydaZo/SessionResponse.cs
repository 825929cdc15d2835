using System.Reflection;

namespace SydaZo
{
	/// <summary>
	/// Reply to a login: the session's id and the address of its realtime server.
	/// </summary>
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class SessionResponse
	{
		public string Id { get; set; }
		public string RTServers { get; set; }
	}
}
