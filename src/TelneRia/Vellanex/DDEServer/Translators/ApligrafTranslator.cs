/*
 * Translates Apligraf DDE names, where every item lives under topic "COT" as "SYMBOL.FIELD".
 * ExtractInfo maps aliases to internal fields, and MakeDDEIdent maps them back.
 */
using System;
using System.Collections.Generic;

namespace Vellanex.DDEServer.Translators
{
    public class ApligrafTranslator : IDDETranslator
    {
        public RequestInfo ExtractInfo(string topico, string item) {
            string[] args = item.Split('.');
            // Any other topic, or an item without exactly one dot, gets a default RequestInfo
            // instead of an exception.
            if (topico.ToUpper() != "COT" || args.Length != 2) {
                return new RequestInfo();
            }
            string symbol = args[0];
            string cmd = args[1];
            int Index = 0;
            if (cmd == "VARPTS") cmd = "VAP";
            if (cmd == "DATAULT") cmd = "DAT";
            // Book fields carry no level digit and are pinned to level 1. For example, "PETR4.VOC"
            // becomes symbol PETR4, field QOC, index 1.
            if (cmd == "OVD") Index = 1;
            if (cmd == "OCP") Index = 1;
            if (cmd == "VOC") { Index = 1; cmd = "QOC"; }
            if (cmd == "VOV") { Index = 1; cmd = "QOV"; }
            FieldDescs Field = (FieldDescs)Enum.Parse(typeof(FieldDescs), cmd, true);
            return new RequestInfo { Symbol = symbol.ToUpper(), Field = Field, Index = Index };
        }

        public List<DDEident> MakeDDEIdent(string Symbol, FieldDescs Field, int Index) {
            string item = Field.ToString();
            if (item == "VAP") item = "VARPTS";
            if (item == "DAT") item = "DATAULT";
            if (item == "QOC") item = "VOC";
            if (item == "QOV") item = "VOV";
            List<DDEident> ret = new List<DDEident>();
            // Levels 0 and 1 produce one "COT" identifier; higher levels produce none.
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
            return "APLIGRAF";
        }

        public string GetDescription() {
            return "Apligraf";
        }
    }

}
