/*
 * Builds WebClient instances that use UTF-8 for strings and decompress gzip or deflate HTTP
 * responses automatically.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace SydaZo
{
    public class WCHelper
    {
        public static WebClient Get()
        {
            return new CompressedWebClient
            {
                Encoding = Encoding.UTF8
            };
        }
    }

    class CompressedWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
            // This is set on every request the client creates.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
    }
}
