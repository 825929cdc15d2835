/*
 * Plain data holder for one broker record: id, name, nickname and market, all as strings.
 */
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class BrokersResponse
	{
		public string id { get; set; }
		public string name { get; set; }
		public string nickname { get; set; }
		public string market { get; set; }
	}
}
