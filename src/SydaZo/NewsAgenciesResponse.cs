/*
 * Data holder for one news agency: its numeric id and name.
 */
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class NewsAgenciesResponse
	{
		public int id { get; set; }
		public string name { get; set; }
	}
}
