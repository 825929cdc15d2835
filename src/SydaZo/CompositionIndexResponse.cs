/*
 * Data holder for one row: index and asset codes as strings plus a decimal Contrib value.
 */
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class CompositionIndexResponse
	{
		public string Indice { get; set; }
		public string Ativo { get; set; }
		public decimal Contrib { get; set; }
	}
}
