/*
 * Contract for mapping a DDE topic and item to request info, and symbol fields to DDE identifiers.
 */
using System;
using System.Collections.Generic;

namespace Vellanex.DDEServer
{
    public interface IDDETranslator
    {        
        RequestInfo ExtractInfo(String topico, String item);
        List<DDEident> MakeDDEIdent(String Symbol, FieldDescs Field, int Index);
        String GetService();
        String GetDescription();
    }

}
