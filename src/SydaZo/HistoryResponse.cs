/*
 * Turns a JSON array of history rows into HistoryResponse objects, then maps each one to a Bar and
 * keeps input order. A row can use either of two field sets: Max/Min/Abe/Fec with Qtt, Neg and
 * Vol, or a single Preco with Quantidade, Negocios and VolumeFinanceiro. For each matching pair,
 * the first field wins and the second is used only when the first is zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class HistoryResponse
	{
		public string Ativo { get; set; }
		public DateTime Data { get; set; }
		public decimal Max { get; set; }
		public decimal Min { get; set; }
		public decimal Abe { get; set; }
		public decimal Fec { get; set; }
		public long Qtt { get; set; }
		public long Neg { get; set; }
		public decimal Vol { get; set; }
		public string Status { get; set; }
		public decimal? Ajuste { get; set; }
		public long? OpenInt { get; set; }
		public decimal? VWAP { get; set; }

		public decimal Preco { get; set; }
		public long Quantidade { get; set; }
		public decimal VolumeFinanceiro { get; set; }
		public int Negocios { get; set; }

		public string CorretCompra { get; set; }

		public string CorretVenda { get; set; }

		/// <summary>
		/// Null or empty input returns an empty list rather than null. Malformed JSON throws from
		/// the deserializer.
		/// </summary>
		public static List<Bar> ParseJSON(string symbol, string dados)
		{
			if (string.IsNullOrEmpty(dados))
				return new List<Bar>();

			IList<HistoryResponse> tmp = JsonConvert.DeserializeObject<IList<HistoryResponse>>(dados);
			var bars = new List<Bar>();

			for (int i = 0; i < tmp.Count; i++)
			{
				var newBar = new Bar();
				// Rebuilds the timestamp from the same fields but with Kind set to Utc, so the
				// clock value is only relabelled, not converted. Milliseconds are dropped.
				newBar.Date = new DateTime(tmp[i].Data.Year, tmp[i].Data.Month, tmp[i].Data.Day, tmp[i].Data.Hour, tmp[i].Data.Minute, tmp[i].Data.Second, DateTimeKind.Utc);

				if (tmp[i].Vol == 0)
					newBar.FinVolume = tmp[i].VolumeFinanceiro; 
				else
					newBar.FinVolume = tmp[i].Vol;

				if (tmp[i].Neg == 0)
					newBar.Trades = tmp[i].Negocios;
				else
					newBar.Trades = tmp[i].Neg;

				if (tmp[i].Qtt == 0)
					newBar.Volume = tmp[i].Quantidade;
				else
					newBar.Volume = tmp[i].Qtt;

				// Missing Ajuste, OpenInt or VWAP values become zero on the Bar.
				newBar.Ajuste = tmp[i].Ajuste.GetValueOrDefault();
				newBar.OpenInt = tmp[i].OpenInt.GetValueOrDefault();
				newBar.VWAP = tmp[i].VWAP.GetValueOrDefault();

				// A nonzero Preco turns the row into a flat bar. For example, Preco 10.5 gives
				// High=Low=Open=Close=10.5.
				if (tmp[i].Preco == 0)
				{
					newBar.High = tmp[i].Max;
					newBar.Low = tmp[i].Min;
					newBar.Open = tmp[i].Abe;
					newBar.Close = tmp[i].Fec;
				}
				else
				{
					newBar.High = tmp[i].Preco;
					newBar.Low = tmp[i].Preco;
					newBar.Open = tmp[i].Preco;
					newBar.Close = tmp[i].Preco;
				}
				newBar.Status = tmp[i].Status ?? "";
				newBar.Stock = tmp[i].Ativo;
				// Rows with a null or empty Ativo fall back to the symbol passed in.
				if (string.IsNullOrEmpty(newBar.Stock))
					newBar.Stock = symbol;

				newBar.BuyerBroker = tmp[i].CorretCompra;
				newBar.SellerBroker = tmp[i].CorretVenda;
				bars.Add(newBar);
			}

			return bars;
		}
	}

}
