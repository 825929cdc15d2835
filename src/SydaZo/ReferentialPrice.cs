using NLog;
using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace SydaZo
{
    public class ReferentialPrice
    {
        /// <summary>
        /// Latest price per symbol, replaced on every successful parse, history lines included. It
        /// is shared across threads.
        /// </summary>
        public static ConcurrentDictionary<string, ReferentialPrice> Lasts = new ConcurrentDictionary<string, ReferentialPrice>();
        public static Logger Logger = LogManager.GetCurrentClassLogger();

        public string Stock { get; set; } //Codigo do Ativo
        public DateTime Timestamp { get; set; } //Momento do cálculo do Preço de Referência
        public float SettlementPrice { get; set; } //Preço de Ajuste - Válido somente para instrumentos futuros; Caso contrário o valor será   zero
        public float ReferentialPriceValue { get; set; } //Preço de Referência Calculado
        public float MaxOperationalTunnel { get; set; } //Limite Máximo do Intervalo Operacional
        public float MinOperationalTunnel { get; set; } //Limite Mínimo do Intervalo Operacional
        public float MaxRejectionTunnel { get; set; } //Limite Máximo do Intervalo de Rejeição
        public float MinRejectionTunnel { get; set; } //Limite Mínimo do Intervalo de Rejeição
        public float MaxAuctionTunnel { get; set; } //Limite Máximo do Intervalo de Leilão
        public float MinAuctionTunnel { get; set; } //Limite Mínimo do Intervalo de Leilão
        public float ReferentialPriceNonAvailable { get; set; } //Campo livre de comentários.
        public float PreviousDaySettlementPrice { get; set; } //Preço de Ajuste no Dia Anterior

		public DateTime CreateDate { get; set; }

		public string Status { get; set; }
		/// <summary>
		/// Parses an RP or HR line. It returns null for other prefixes, fewer than twelve fields,
		/// or any parse error, which is logged. A null argument throws before the try.
		/// </summary>
		internal static ReferentialPrice ParseReferentialPrice(string price)
		{
			CultureInfo pt_br = new CultureInfo("pt-BR");
			if (price.StartsWith("HR") || price.StartsWith("RP"))
			{
				try
				{   //RP;XYZT34;29/08/2019 12:00:25;22,39;23,74;22,84;22,14;26,13;19,54;23,19;22,86;29,20;22,87
					// HR -> historico
					bool isHistory = price.StartsWith("HR");
					// Drops the two-letter prefix and its separator, so x[0] is the symbol.
					price = price.Remove(0, 3);
					var x = price.Split(';');
					if (x.Length > 11)
					{
						ReferentialPrice newPrice = new ReferentialPrice();
						newPrice.Stock = x[0];                                          //Codigo do ativo - XYZT34
						// Dates and numbers use pt-BR, with day-first dates and comma decimals, so
						// "22,39" reads as 22.39.
						newPrice.Timestamp = DateTime.Parse(x[1].Trim(), pt_br);    //Momento do cálculo do PrRef - 29/08/2019 12:00:25
						// Field order differs from the order the properties are declared in; x[8]
						// is the reference price.
						newPrice.MaxOperationalTunnel = Convert.ToSingle(x[2], pt_br);          //Limite Máximo do Intervalo Operacional
						newPrice.MinOperationalTunnel = Convert.ToSingle(x[3], pt_br);          //Limite Mínimo do Intervalo Operacional
						newPrice.MaxRejectionTunnel = Convert.ToSingle(x[4], pt_br);            //Limite Máximo do Intervalo de Rejeição
						newPrice.MinRejectionTunnel = Convert.ToSingle(x[5], pt_br);            //Limite Mínimo do Intervalo de Rejeição
						newPrice.MaxAuctionTunnel = Convert.ToSingle(x[6], pt_br);              //Limite Máximo do Intervalo de Leilão
						newPrice.MinAuctionTunnel = Convert.ToSingle(x[7], pt_br);              //Limite Mínimo do Intervalo de Leilão
						newPrice.ReferentialPriceValue = Convert.ToSingle(x[8], pt_br);         //Preço de Referência Calculado
						newPrice.SettlementPrice = Convert.ToSingle(x[9], pt_br);              //Preço de Ajuste - Válido somente para instrumentos futuros; Caso contrário o valor será zero
						newPrice.ReferentialPriceNonAvailable = Convert.ToSingle(x[10], pt_br); //Campo livre de comentários.
						newPrice.PreviousDaySettlementPrice = Convert.ToSingle(x[11], pt_br);    //Preço de Ajuste no Dia Anterior
						// "H:" marks a history line; live lines get an empty status.
						newPrice.Status = isHistory ? "H:" : "";
						// Only a fully parsed price reaches Lasts; a failure part way leaves the
						// previous entry.
						Lasts.AddOrUpdate(newPrice.Stock, newPrice, (key, old) => { return newPrice; });
						return newPrice;
					}

				}
				catch (Exception err)
				{
					Logger.Error(err, "ParseReferentialPrice");
				}
			}
			return null;

		}
	}
}
