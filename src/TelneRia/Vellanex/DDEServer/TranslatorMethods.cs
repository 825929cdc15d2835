/*
 * Callback that returns string data for a topic and item.
 */
namespace Vellanex.DDEServer
{       
    public delegate string RequestData(string topico, string item);
}
