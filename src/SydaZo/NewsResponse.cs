/*
 * Data holder for one page of a news item's text.
 */
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class NewsResponse
	{
		public int PageNumber { get; set; }
		public string Text { get; set; }
	}
}
