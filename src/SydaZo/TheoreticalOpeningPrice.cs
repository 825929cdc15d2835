using System;
using NLog;

namespace SydaZo
{
	/// <summary>
	/// Leilao
	/// </summary>
	public class TheoreticalOpeningPrice
	{
		/// <summary>
		/// Logger Interno
		/// </summary>
		public static Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Papel
		/// </summary>
		public string Stock { get; set; }
		/// <summary>
		/// Price
		/// </summary>
		public decimal Price { get; set; }
		/// <summary>
		/// Quantidade
		/// </summary>
		public long Quantity { get; set; }
		/// <summary>
		/// SideOfOffersNotMet
		/// </summary>
		public string DirectionOfOffersNotMet { get; set; }
		/// <summary>
		/// Quantidade não Executada
		/// </summary>
		public long QuantityNotTaken { get; set; }
		/// <summary>
		/// Variação em Relação ao dia anterior
		/// </summary>
		public decimal VariationInRelationToPreviousDay { get; set; }
		public string Status { get; set; }

		internal static TheoreticalOpeningPrice ParseTheoreticalOpeningPrice(string dado)
		{
			if (dado.StartsWith("OP") || dado.StartsWith("HO"))
			{
				// Conversion failures are logged and turned into null, so callers never see the
				// exception.
				try
				{
					bool history = dado.StartsWith("HO");
					dado = dado.Remove(0, 3);
					var items = dado.Split(';');

					// Six fields are required; fewer returns null without logging anything.
					if (items.Length > 5)
					{
						return new TheoreticalOpeningPrice
						{
							Stock = items[0],
							Price = Convert.ToDecimal(items[1]),
							Quantity = Convert.ToInt64(items[2]),
							DirectionOfOffersNotMet = items[3],
							QuantityNotTaken = Convert.ToInt64(items[4]),
							VariationInRelationToPreviousDay = Convert.ToDecimal(items[5]),
                            Status = history ? "H" : " "
						};
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "ParseTheoreticalOpeningPrice");
				}
			}
			return null;
		}


	}

}
