/*
 * Plain holders for a symbol's requested field and index, and for a DDE topic and item.
 */
using System;

namespace Vellanex.DDEServer
{
    public class RequestInfo
    {
        public String Symbol;
        public FieldDescs Field;
        public int Index;
    }
    public class DDEident
    {
        public string Topic;
        public string Item;
    }
}
