/*
 * Translates between ADVFN DDE names and internal symbol, field and level requests. A topic is a
 * symbol that may carry a "BOV_" or "BMF_" prefix. ExtractInfo records each prefixed topic in
 * ConversionBag, which lets MakeDDEIdent later rebuild the same prefixed topic for that symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellanex.DDEServer.Translators
{
    public class ADVFNTranslator : IDDETranslator
    {
        SortedList<string, string> ConversionBag = new SortedList<string, string>();

        public RequestInfo ExtractInfo(string topico, string item) {
            string sym = topico;
            // For example, "BOV_PETR4" gives sym "PETR4", and the bag maps PETR4 to BOV_PETR4. An
            // existing entry is never overwritten, so the first prefix seen for a symbol wins.
            if (topico.StartsWith("BOV_") || topico.StartsWith("BMF_")) {
                sym = topico.Remove(0, 4).ToUpper();
            }
            if (topico != sym && !ConversionBag.ContainsKey(sym)) {
                ConversionBag.Add(sym, topico);
            }
            item = item.ToUpper();
            if (item == "FEC_ANT") item = "FEC";
            if (item == "HORA_ULT") item = "HOR";
            if (item == "HORA") item = "HOR";
            if (item == "VOL_ULT") item = "QUL";
            if (item == "VAB") item = "VAP";
            if (item == "OFC") item = "OCP1";
            if (item == "OFV") item = "OVD1";
            int Index = 0;
            int i = 0;
            // Scans backwards over trailing digits to split off the book level. "OCP3" stops at
            // 'P', giving Index 3 and item "OCP". "OFC" has already become "OCP1" and splits to
            // OCP with level 1.
            for (i = item.Length - 1; i >= 0 && "0123456789".Contains(item[i]); i--) ;
            if (i < (item.Length - 1)) {
                Index = Convert.ToInt32(item.Substring(i + 1));
                item = item.Remove(i + 1);
            }
            // Field names are matched case-insensitively. An unknown name throws
            // ArgumentException.
            FieldDescs Field = (FieldDescs)Enum.Parse(typeof(FieldDescs), item, true);
            return new RequestInfo { Symbol = sym.ToUpper(), Field = Field, Index = Index };
        }

        public List<DDEident> MakeDDEIdent(string Symbol, FieldDescs Field, int Index) {
            string item = Field.ToString();
            string topic = Symbol;
            if(ConversionBag.ContainsKey(topic))
                topic = ConversionBag[topic];
            if (item == "FEC") item = "FEC_ANT";
            if (item == "HOR") item = "HORA_ULT";
            if (item == "QUL") item = "VOL_ULT";
            if (item == "VAP") item = "VAB";
            if (item == "OCP" && Index == 1) item = "OFC";
            if (item == "OVD" && Index == 1) item = "OFV";
            List<DDEident> ret = new List<DDEident>();
            // Only level 0 or 1 produces an identifier; deeper book levels return an empty list.
            if (Index <= 1) {
                ret.Add(new DDEident {
                    Topic = topic,
                    Item = item
                });
            }
            return ret;
        }

        public string GetService() {
            return "ADVFN";
        }

        public string GetDescription() {
            return "ADVFN";
        }
    }

}
