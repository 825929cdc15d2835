/*
 * Keeps, per upper-cased symbol, the distinct field and index pairs registered for it; Add creates
 * the symbol's list on first use and Get hands back that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellanex.DDEServer
{
	public class CustomFieldsHelper
	{
        static SortedList<String, List<RegisterItem>> Registered = new SortedList<string, List<RegisterItem>>();

        public static void Add(String Symbol, FieldDescs F,int I)
        {
            Symbol = Symbol.ToUpper();
            if (!Registered.ContainsKey(Symbol))
                Registered.Add(Symbol, new List<RegisterItem>());

            // A pair already present is not added again, so repeated registration is harmless.
            if (Registered[Symbol].Where((RegisterItem r) => { return r.Field == F && r.Index == I; }).Count() == 0)
                Registered[Symbol].Add(new RegisterItem() { Field = F, Index = I });
        }

        public static List<RegisterItem> Get(String Symbol)
        {
            Symbol = Symbol.ToUpper();
            // Lookup is case-insensitive through upper-casing; an unregistered symbol gives null,
            // not an empty list.
            if (Registered.ContainsKey(Symbol))
                return Registered[Symbol];
            else return null;
        }

        public class RegisterItem
        {
            public FieldDescs Field;
            public int Index;
        }
    }
}
