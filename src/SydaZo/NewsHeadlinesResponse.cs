/*
 * Data holder for one headline: agency, item number, send time as a full DateTime, priority and
 * page count.
 */
using System;
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class NewsHeadlinesResponse
	{
		public int AgencyIdentification { get; set; }
		public int NewsItemNumber { get; set; }
		public DateTime NewsSchedule { get; set; }
		public int Priority { get; set; }
		public int NumberOfNewsPages { get; set; }
		public string Headline { get; set; }
	}
}
