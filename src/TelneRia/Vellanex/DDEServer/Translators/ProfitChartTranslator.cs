/*
 * Translates ProfitChart DDE names, where items live under topic "COT" as "SYMBOL.FIELD". A few
 * aliases are mapped both ways, and book fields are fixed at level 1.
 */
using System;
using System.Collections.Generic;

namespace Vellanex.DDEServer.Translators
{
    public class ProfitChartTranslator : IDDETranslator
    {
        public RequestInfo ExtractInfo(string topico, string item) {
            string[] args = item.Split('.');
            if (topico.ToUpper() != "COT" || args.Length != 2) {
                return new RequestInfo();
            }
            string symbol = args[0];
            string cmd = args[1];
            int Index = 0;
            if (cmd == "VARPTS") cmd = "VAP";
            // ProfitChart's VOL is the internal VFT, and MakeDDEIdent maps it back.
            if(cmd == "VOL") cmd = "VFT";
            if (cmd == "OVD") Index = 1;
            if (cmd == "OCP") Index = 1;
            // Matching is case-insensitive, but the alias checks above are not, so "varpts"
            // reaches Enum.Parse unmapped.
            FieldDescs Field = (FieldDescs)Enum.Parse(typeof(FieldDescs), cmd, true);
            return new RequestInfo { Symbol = symbol.ToUpper(), Field = Field, Index = Index };
        }

        public List<DDEident> MakeDDEIdent(string Symbol, FieldDescs Field, int Index) {
            string item = Field.ToString();
            if (item == "VAP") item = "VARPTS";
            if (item == "VFT") item = "VOL";
            List<DDEident> ret = new List<DDEident>();
            // Levels 0 and 1 produce one identifier; higher levels produce none.
            if (Index < 2) {
                item = Symbol + "." + item;
                ret.Add(new DDEident {
                    Topic = "COT",
                    Item = item
                });
            }
            return ret;
        }

        public string GetService() {
            return "PROFITCHART";
        }

        public string GetDescription() {
            return "ProfitChart";
        }
    }

}
