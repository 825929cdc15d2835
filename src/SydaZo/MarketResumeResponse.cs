/*
 * Data holder for one asset's summary row. prevpreco and prevdata are nullable, so a missing
 * previous price or date can stay null.
 */
using System;
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class MarketResumeResponse
	{
		public string Ativo { get; set; }
		public long neg { get; set; }
		public long qtt { get; set; }
		public decimal vol { get; set; }
		public decimal preco { get; set; }
		public decimal? prevpreco { get; set; }
		public DateTime data { get; set; }
		public DateTime? prevdata { get; set; }
		public decimal Float { get; set; }
	}
}
