/*
 * Data holder for a dated pair of optional decimal factors, FatorQTT and FatorVal.
 */
using System.Reflection;
using System;
namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class ParametersResponse
	{
		public DateTime Data { get; set; }
		public decimal? FatorQTT { get; set; }
		public decimal? FatorVal { get; set; }
	}
}
