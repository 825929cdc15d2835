/*
 * Translates names for the TZ DDE service. The topic is the symbol, and the item is a field name
 * with a level given either as trailing digits or, for book fields, as a letter suffix A to E.
 * ExtractInfo accepts both forms, but MakeDDEIdent only publishes the plain and digit forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellanex.DDEServer.Translators
{
    public class TZTranslator : IDDETranslator
    {
        public RequestInfo ExtractInfo(string topico, string item) {
            int Index = 0;
            int i = 0;
            for (i = item.Length - 1; i >= 0 && "0123456789".Contains(item[i]); i--) ;
            if (i < (item.Length - 1)) {
                Index = Convert.ToInt32(item.Substring(i + 1));
                item = item.Remove(i + 1);
            }
            string cmd = item.ToUpper();
            // Digits were already removed, so "OCP2" arrives here as "OCP" with Index 2. A
            // 4-character name such as "OCPB" instead uses its letter: B gives level 2.
            if (cmd.StartsWith("OCP") ||
                cmd.StartsWith("OVD") ||
                cmd.StartsWith("NOC") ||
                cmd.StartsWith("NOV")||
                cmd.StartsWith("QOC")||
                cmd.StartsWith("QOV")) {
                if (cmd.Length == 4) { 
                    if(cmd.EndsWith("A"))
                        Index = 1;
                    else if(cmd.EndsWith("B"))
                        Index = 2;
                    else if(cmd.EndsWith("C"))
                        Index = 3;
                    else if(cmd.EndsWith("D"))
                        Index = 4;
                    else if(cmd.EndsWith("E"))
                        Index = 5;
                    // The fourth character is dropped even when it is not A to E, and in that case
                    // the level keeps its digit value.
                    cmd = cmd.Substring(0,3);
                } else if (Index == 0) { 
                    // A 3-character book field with no digits defaults to level 1.
                    Index = 1;
                }
            }
            FieldDescs Field = (FieldDescs)Enum.Parse(typeof(FieldDescs), cmd, true);
            return new RequestInfo { Symbol = topico.ToUpper(), Field = Field, Index = Index };
        }

        public List<DDEident> MakeDDEIdent(string Symbol, FieldDescs Field, int Index) {
            string item = Field.ToString();
            List<DDEident> ret = new List<DDEident>();
            // Level 1 is published both as the plain name and with the suffix ("OCP" and "OCP1").
            // Other levels get only the suffixed form, and level 0 gets only the plain name.
            if (Index == 1) { 
                ret.Add(new DDEident {
                    Topic = Symbol,
                    Item = item
                });
            }
            if (Index != 0)
                item += Index;
            ret.Add(new DDEident {
                Topic = Symbol,
                Item = item
            });
            return ret;
        }

        public string GetService() {
            return "TZ";
        }

        public string GetDescription() {
            return "TZDDEServer";
        }
    }

}
