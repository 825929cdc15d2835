/*
 * Data holder for one symbol's reference record: mostly strings, plus nullable numbers, dates and
 * flags. Each nullable field can stay null when its value is absent. Callers should check HasValue
 * or use GetValueOrDefault instead of assuming zero or false.
 */
using System;
using System.Reflection;

namespace SydaZo
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class SymbolsResponse
	{
		public string Ativo { get; set; }
		public string Nome { get; set; }
		public string Mercado { get; set; }
		/// <summary>
		/// Ajuste is a string here, unlike the nullable decimal Ajuste in HistoryResponse.
		/// </summary>
		public string Ajuste { get; set; }
		public string Tipo { get; set; }
		public string Governanca { get; set; }
		public bool? ForneceIDY { get; set; }
		public DateTime? Criacao { get; set; }
		public bool? PorMil { get; set; }
		public string Grupo { get; set; }
		public string Bolsa { get; set; }
		public int? Versao { get; set; }
		public string HorarioDeNegociacao { get; set; }
		public string Setor { get; set; }
		public string SubSetor { get; set; }
		public string Segmento { get; set; }
		public int? LotePadrao { get; set; }
		/// <summary>
		/// FormaDeCotacao and the ParamCong fields are nullable doubles, while PrecoExercicioOpcoes
		/// is a nullable decimal.
		/// </summary>
		public double? FormaDeCotacao { get; set; }
		public decimal? PrecoExercicioOpcoes { get; set; }
		public string ISIN { get; set; }
		public string IndicacaoDeOpcao { get; set; }
		public DateTime? DataDeVencimento { get; set; }
		public string PapelObjeto { get; set; }
		public double? ParamCongNegDirPreco { get; set; }
		public double? ParamCongNegDirQtd { get; set; }
		public double? ParamCongNegDirCapSocial { get; set; }
		public double? ParamCongNegComumPreco { get; set; }
		public double? ParamCongNegComumQtd { get; set; }
		public double? ParamCongNegComumCapSocial { get; set; }
		public int? DiasUteisParaVencimento { get; set; }
		public double? IncrMinimo { get; set; }

	}
}
