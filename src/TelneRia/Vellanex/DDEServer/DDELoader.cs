/*
 * Keeps one DDEFeeder per enabled quote format in a static list, keyed by each translator's
 * service name. Start always enables the TZ format and enables or disables each other format from
 * the saved Configurations flags. Each new feeder receives the value ddcon holds at the time it is
 * created. Stop disposes every feeder and sets the list to null, after which CheckItem and Start
 * no longer do anything.
 */
using Vellanex.DDEServer.Translators;
using System.Collections.Generic;
using System.Linq;
using tzDDE;

namespace Vellanex.DDEServer
{
    public class DDELoader {
        static List<DDEFeeder> _DDEFeeder = new List<DDEFeeder>();
        static public tzDDE.Proof.DdeContext ddcon = null;
        static TZTranslator tztranslator = new TZTranslator();
        static ADVFNTranslator advfntranslator = new ADVFNTranslator();
        static EnfoqueTranslator enfoquetranslator = new EnfoqueTranslator();
        static ApligrafTranslator apligraftranslator = new ApligrafTranslator();
        static ProfitChartTranslator profitcharttranslator = new ProfitChartTranslator();
        static TZMSTranslator tzmstranslator = new TZMSTranslator();

        /// <summary>
        /// Reconciles one format with its flag. It adds a feeder when the flag is on and none
        /// exists, and removes and disposes the feeder when the flag is off and one exists. It
        /// returns true only when a feeder was created, so calling Start again applies the current
        /// configuration without duplicating feeders.
        /// </summary>
        static bool CheckItem(bool Enabled, IDDETranslator trans) {
            if (_DDEFeeder != null)
            {
                lock (_DDEFeeder)
                {
                    DDEFeeder current = _DDEFeeder.Where(x => x.Service == trans.GetService()).FirstOrDefault();
                    if (Enabled && current == null) {
                        _DDEFeeder.Add(new DDEFeeder(trans.GetService(), trans, ddcon));
                        LogProvider.Add(LogProvider.LogEntryType.Information, "Formato " + trans.GetDescription() + " iniciado");
                        return true;
                    }
                    else if (!Enabled && current != null) {
                        _DDEFeeder.Remove(current);
                        current.Dispose();
                        LogProvider.Add(LogProvider.LogEntryType.Information, "Formato " + trans.GetDescription() + " encerrado");
                    }
                }
            }
            return false;
        }

        static public void Start() {
            CheckItem(true, tztranslator);
            var c = TelneRia.Configurations.Get();
            CheckItem(c.ADVFN, advfntranslator);
            CheckItem(c.Apligraf, apligraftranslator);
            CheckItem(c.Enfoque, enfoquetranslator);
            CheckItem(c.ProfitChart, profitcharttranslator);
            CheckItem(c.TZMetaSolution, tzmstranslator);
        }

        static public void Stop() {
            if (_DDEFeeder != null) {
                foreach(var x in _DDEFeeder){
                    x.Dispose();
                }
                // From here on the list is null, so every later CheckItem skips its work and
                // nothing can be restarted.
                _DDEFeeder = null;
            }
        }
    }
}
