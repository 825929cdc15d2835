using System;
using System.Globalization;

namespace SydaZo
{
    public class News
	{
        public int AgencyIdentification { get; set; }   //A identificação da agência provedora da notícia. Código numérico de 4 dígitos.
        public int Priority { get; set; }            //A criticidade da notícia, representada por 0 quando crítica e 1 quando normal.
        public int NewsItemNumber { get; set; }      //Número da notícia.
        public TimeSpan NewsSchedule { get; set; }              //Hora e minuto de envio da notícia no formato hh:mm.
        public int NumberOfNewsPages { get; set; }   //Quantidade de página(s) de cada notícia.
        public int PageNumber { get; set; }           //O número da página da notícia.
        public string HeadLine { get; set; }          //As 12 primeiras palavras da notícia.
		/// <summary>
		/// Parses an NW stream line into News and returns null for any other prefix. A null
		/// argument throws. Fewer than six fields or a non-numeric field also throws, because
		/// nothing here catches it.
		/// </summary>
		public static News ParseNews(string news)
		{
			CultureInfo pt_br = new CultureInfo("pt-BR");
			if (news.StartsWith("NW"))
			{
				// Drops the prefix and its separator, three characters, so x[0] is the agency.
				news = news.Remove(0, 3);
				var x = news.Split(';');
				News newNews = new News();
				newNews.AgencyIdentification = Convert.ToInt32(x[0]);        //a Identificação da agencia
				newNews.NewsItemNumber = Convert.ToInt32(x[1]);             //número da noticia
				newNews.NewsSchedule = TimeSpan.Parse(x[2]);             //hora
				newNews.NumberOfNewsPages = Convert.ToInt32(x[3]);          //número de páginas da noítica
				newNews.PageNumber = Convert.ToInt32(x[4]);                 //número da página
				newNews.HeadLine = x[5];                                 //As 12 primeiras palavras da notícia.

				// Priority is optional. Without a seventh field it keeps its default of 0.
				if (x.Length > 6)   // se a prioridade for enviada
					newNews.Priority = Convert.ToInt32(x[6]);     //Priority / Urgency Indicator.
																  /* 0 - critical
																   * 1 - normal
																   * 2 - cosultive / analysis
																   */
				return newNews;
			}
			else // não é uma notícia
				return null;
		}

	}
}
