/*
 * Topic connection callback; the handler sets Accept through the ref argument.
 */
namespace Vellanex.DDEServer
{    
    public delegate void TopicConnect(string topico, ref bool Accept);

}
