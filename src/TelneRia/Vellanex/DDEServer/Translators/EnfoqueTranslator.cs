/*
 * Translates Enfoque DDE names (service "GOL"). Items live under topic "COT" as "SYMBOL.FIELD",
 * optionally followed by a level number. The symbol ERBBC is exposed internally as SELIC and
 * mapped back on output. MakeDDEIdent can return several identifiers for one value, so every alias
 * a client may subscribe to receives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellanex.DDEServer.Translators
{
    public class EnfoqueTranslator : IDDETranslator
    {
        SortedList<string, string> ConversionBag = new SortedList<string, string>();

        public RequestInfo ExtractInfo(string topico, string item) {
            string[] args = item.Split('.');
            if (topico.ToUpper() != "COT" || args.Length != 2) {
                return new RequestInfo();
            }
            string symbol = args[0].ToUpper();
            string cmd = args[1].ToUpper();
            if (symbol == "ERBBC") symbol = "SELIC";
            int Index = 0;
            int i = 0;
            // The digit split runs only on the field part, so digits inside the symbol are
            // untouched. For example, "PETR4.OC2" gives cmd "OC" and Index 2, which then maps to
            // OCP.
            for (i = cmd.Length - 1; i >= 0 && "0123456789".Contains(cmd[i]); i--) ;
            if (i < (cmd.Length - 1)) {
                Index = Convert.ToInt32(cmd.Substring(i + 1));
                cmd = cmd.Remove(i + 1);
            }
            if (cmd == "DTUL") cmd = "DAT";
            if (cmd == "ESPEC") cmd = "NOM";
            if (cmd == "VARPTS") cmd = "VAP";
            if (cmd == "VARPCT") cmd = "VAR";
            if (cmd == "VOLF") cmd = "VFT";
            if (cmd == "OV") cmd = "OVD";
            if (cmd == "OC") cmd = "OCP";
            // A field part made only of digits, or an empty one such as "PETR4.", is treated as
            // the last price (ULT).
            if (cmd == "") cmd = "ULT";
            // Buy and sell book fields with no level default to level 1.
            if (cmd == "OCP" || cmd == "OVD") {
                if (Index == 0) Index = 1;
            }
            FieldDescs Field = (FieldDescs)Enum.Parse(typeof(FieldDescs), cmd, true);
            return new RequestInfo { Symbol = symbol.ToUpper(), Field = Field, Index = Index };
        }

        public List<DDEident> MakeDDEIdent(string Symbol, FieldDescs Field, int Index) {
            if (Symbol == "SELIC")
                Symbol = "ERBBC";
            string item = Field.ToString();
            if (item == "DAT") item = "DTUL";
            if (item == "NOM") item = "ESPEC";
            if (item == "VAP") item = "VARPTS";
            if (item == "VFT") item = "VOLF";
            // The level is appended as digits, so OCP at level 2 becomes "PETR4.OCP2".
            if (Index != 0)
                item += Index.ToString();
            item = Symbol + "." + item;
            List<DDEident> ret = new List<DDEident>();
            ret.Add(new DDEident {
                Topic = "COT",
                Item = item
            });
            // VAR is also published under VARPCT, the name ExtractInfo accepts for it.
            if (Field.ToString() == "VAR") {
                ret.Add(new DDEident {
                    Topic = "COT",
                    Item = Symbol + ".VARPCT"
                });
            }
            // Book fields are also published under their short names, so "PETR4.OCP2" is joined by
            // "PETR4.OC2".
            if (Field.ToString() == "OCP") {
                ret.Add(new DDEident {
                    Topic = "COT",
                    Item = item.Replace("OCP", "OC")
                });
            }
            if (Field.ToString() == "OVD") {
                ret.Add(new DDEident {
                    Topic = "COT",
                    Item = item.Replace("OVD", "OV")
                });
            }
            if (Index == 1) {//manter essa informação genérica no index 0 permite acesso direto sem necessidade de index
                // z holds the count before the loop, so only the original entries are copied. Each
                // copy drops the final "1": with OCP at level 1 the result is PETR4.OCP1,
                // PETR4.OC1, PETR4.OCP and PETR4.OC.
                for (int z = ret.Count, i = 0; i < z; i++) {
                    ret.Add(new DDEident {
                        Topic = "COT",
                        Item = ret[i].Item.Substring(0, ret[i].Item.Length - 1)
                    });
                }
            }
            return ret;
        }

        public string GetService() {
            return "GOL";
        }

        public string GetDescription() {
            return "Enfoque";
        }
    }

}
