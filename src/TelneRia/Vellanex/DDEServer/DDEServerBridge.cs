/*
 * A DDE server that delegates its decisions to two events: OnTopicConnect accepts or refuses
 * topics, and OnRequestData supplies each value as a string. Both request and advise traffic go
 * through GetData, which turns the text into ASCII bytes. Exceptions in the data path are
 * swallowed and answered with empty data.
 */
using System;
using TelneRia;
using System.Text;
using tzDDE.Proof;

namespace Vellanex.DDEServer
{
    public class DDEServerBridge : tzDDE.Server.DdeServer
    {
        public event RequestData OnRequestData = null;
        public event TopicConnect OnTopicConnect = null;

        /// <summary>
        /// A static lock shared by every instance, so instances built with a context register one
        /// at a time.
        /// </summary>
        static private object singleregister = new object();
        
        /// <summary>
        /// With no handler attached, every item answers with an empty string.
        /// </summary>
        protected string DoOnRequestData(string topico, string item) {
            if (OnRequestData != null) {
                return OnRequestData(topico, item);
            }
            return "";
        }

        /// <summary>
        /// With no handler attached, every topic connection is refused.
        /// </summary>
        protected void DoOnTopicConnect(string topico, ref bool Accept) {
            if (OnTopicConnect != null) {
                OnTopicConnect(topico, ref Accept);
            }
            else {
                Accept = false;
            }
        }

        /// <summary>
        /// Non-empty text gets a trailing zero byte, so "12.5" becomes 5 bytes. Empty text becomes
        /// an empty array with no terminator.
        /// </summary>
        private byte[] GetData(string topic, string item) {
            string ret = DoOnRequestData(topic, item);
            if (ret != "")
                return Encoding.ASCII.GetBytes(ret + '\0');
            else
                return Encoding.ASCII.GetBytes(ret);
        }

        public DDEServerBridge(string service)
            : base(service) {
            try {
                Register();
            }
            catch (Exception er) {
                LogProvider.Add(LogProvider.LogEntryType.Error, er.Message);
            }
        }

        /// <summary>
        /// Calls Register repeatedly, pausing 200 ms after each call, until IsRegistered is true.
        /// An exception from Register ends the loop and is only logged.
        /// </summary>
        public DDEServerBridge(string service, DdeContext context)
            : base(service, context) {
            try {
                lock (singleregister)
                {
                    if (!IsRegistered)
                    {
                        do
                        {
                            Register();
                            System.Threading.Thread.Sleep(200);
                        } while (!IsRegistered);
                    }
                }
            }
            catch (Exception er) {
                LogProvider.Add(LogProvider.LogEntryType.Error, er.Message);
            }
        }

        protected override bool OnBeforeConnect(string topic) {
            bool accept = true;
            DoOnTopicConnect(topic, ref accept);
            return accept;
        }

        /// <summary>
        /// An empty result is sent as a single zero byte, so advise clients receive an empty string
        /// rather than no data. Any exception yields an empty array.
        /// </summary>
        protected override byte[] OnAdvise(string topic, string item, int format) {
            try {
                byte[] ret = GetData(topic, item);
                if (ret.Length == 0) {
                    return Encoding.ASCII.GetBytes("\0");
                }
                return ret;
            }
            catch { }
            return new byte[0];
        }

        /// <summary>
        /// Any exception, including one from the OnRequestData handler, becomes an empty result.
        /// </summary>
        protected override RequestResult OnRequest(tzDDE.Server.DdeConversation conversation, string item, int format) {
            try {
                return new RequestResult(GetData(conversation.Topic, item));
            }
            catch { }
            return new RequestResult(new byte[0]);
        }

        protected override bool OnStartAdvise(tzDDE.Server.DdeConversation conversation, string item, int format) {
            // Only allow text values to be advised.
            return (format == 1);
        }

    }
}
