/*
 * Serves market data to DDE clients. It creates a DDE server bridge, accepts every topic
 * connection, and answers each topic/item request by translating it into a symbol, field and
 * index. Trades and minibooks arriving from Marketdata go through Advise(Trade, Minibook). Advise
 * stores the latest of each per symbol in ReceivedData and calls ConvertAndAdvise for every field
 * whose value changed, and the bridge then reads those values back through dde_OnRequestData. The
 * first request for a symbol registers it with Marketdata, keyed in the static Symbols dictionary.
 * Dispose raises a flag that makes both paths return early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SydaZo;
using tzDDE;

namespace Vellanex.DDEServer
{
    public class DDEFeeder : IDisposable
    {
        /// <summary>
        /// Marked volatile so the write in Dispose is seen by other threads that read it in
        /// dde_OnRequestData and ConvertAndAdvise without a lock.
        /// </summary>
        private volatile bool _Disposing;
        /// <summary>
        /// Built lazily by getDDE with the request and connect handlers attached; Dispose disposes
        /// it and sets it back to null.
        /// </summary>
        private DDEServerBridge ServerBridge = null;

        public string Service = "";

        /// <summary>
        /// Holds, per trimmed symbol, the last trade (Tick) and the last merged minibook; the
        /// request path reads only from here for live fields, so a symbol with no stored data
        /// always answers an empty string.
        /// </summary>
        private ReceivedDataList ReceivedData = new ReceivedDataList();

        /// <summary>
        /// Static, so it is shared by every DDEFeeder instance; only the presence of a key is
        /// checked, through TryAdd, and the stored value is never read here.
        /// </summary>
        public static ConcurrentDictionary<string, int> Symbols = new ConcurrentDictionary<string, int>();

        public tzDDE.Proof.DdeContext _ddeContext;
        private IDDETranslator Translator;
        /// <summary>
        /// Names of the MiniBookFields members; a request counts as a minibook request when
        /// ri.Field.ToString() equals one of these names, so the match depends on FieldDescs and
        /// MiniBookFields using the same member names.
        /// </summary>
        private List<string> MinibookFieldNames = new List<string>(Enum.GetNames(typeof(MiniBookFields)));

        public DDEFeeder(string Service, IDDETranslator translator, tzDDE.Proof.DdeContext ddcon)
        {
            Translator = translator;
            this.Service = Service;
            _ddeContext = ddcon;
            // The bridge comes first, so that an update arriving meanwhile finds it.
            getDDE();
            // Handlers are attached only after the bridge exists, so the Advise calls they make
            // can reach getDDE().
            Marketdata.TradeArrived += new TradeDelegate(SydaZo_TradeArrived);
            Marketdata.MinibookArrived += new MinibookDelegate(SydaZo_MinibookArrived);
        }

        /// <summary>
        /// Exceptions are swallowed so a failure while storing or advising does not propagate back
        /// into the Marketdata event that raised it.
        /// </summary>
        private void SydaZo_MinibookArrived(MinibookEventArgs e)
        {
            try
            {
                Advise(e.MinibookObject);
            }
            catch { }
        }

        private void SydaZo_TradeArrived(TradeEventArgs e)
        {
            try
            {
                // A trade whose stock is "." is renamed TIMER before it is logged and stored, so
                // it is kept and advised under the topic TIMER.
                if (e.TradeObject.Stock == ".")
                {
                    e.TradeObject.Stock = "TIMER";
                }
                Console.WriteLine(e.TradeObject.Stock + " @ " + e.TradeObject.Timestamp.ToString());
                Advise(e.TradeObject);
            }
            catch { }
        }

        /// <summary>
        /// Creates the bridge at most once while ServerBridge is non-null, which keeps the two
        /// handlers from being attached twice; when no context was passed to the constructor, it
        /// makes its own.
        /// </summary>
        private DDEServerBridge getDDE()
        {
            if (ServerBridge == null)
            {
                if (_ddeContext == null)
                    _ddeContext = new tzDDE.Proof.DdeContext();
                ServerBridge = new DDEServerBridge(Service, _ddeContext);
                ServerBridge.OnRequestData += dde_OnRequestData;
                ServerBridge.OnTopicConnect += dde_OnTopicConnect;
            }
            return ServerBridge;
        }

        /// <summary>
        /// Every topic connection is accepted, so any topic name can reach dde_OnRequestData.
        /// </summary>
        private void dde_OnTopicConnect(string topico, ref bool Accept)
        {
            Accept = true;     //Sempre aceita conexão sem validar nome do serviço e tópico.
        }

        private RequestInfo ExtractInfo(string topico, string item)
        {
            // The quotes and the prefix, in either case, are removed before translation, so the
            // aliases and the plain item names resolve to the same field.
            item = System.Text.RegularExpressions.Regex.Replace(item.Trim('\''), "_xlbgnm\\.", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return Translator.ExtractInfo(topico, item);
        }

        /// <summary>
        /// Takes the identifiers from the translator; when the first item ends in a digit, it adds
        /// three aliases under the same topic: quoted, prefixed, and prefixed and quoted. For an
        /// item X1 that gives 'X1', _xlbgnm.X1 and '_xlbgnm.X1', the same forms ExtractInfo strips,
        /// so clients using any of them are notified.
        /// </summary>
        private DDEident[] MakeDDEIdent(string Symbol, FieldDescs Field, int Index)
        {
            List<DDEident> ret = Translator.MakeDDEIdent(Symbol, Field, Index);
            if (ret != null && ret.Count > 0 && ret[0].Item != null && ret[0].Item.Length > 0)
            {
                if ("0123456789".Contains(ret[0].Item[ret[0].Item.Length - 1].ToString()))
                {
                    ret.Add(new DDEident() { Topic = Symbol, Item = "'" + ret[0].Item + "'" });
                    ret.Add(new DDEident() { Topic = Symbol, Item = "_xlbgnm." + ret[0].Item });
                    ret.Add(new DDEident() { Topic = Symbol, Item = "'_xlbgnm." + ret[0].Item + "'" });
                }
            }
            return ret.ToArray();
        }

        private BrokerNickNameConverter _bnc;

        /// <summary>
        /// Creates the converter on first use; it is needed only for the SEL and BUY fields.
        /// </summary>
        private BrokerNickNameConverter GetBroker()
        {
            if (_bnc == null)
            {
                _bnc = new BrokerNickNameConverter();
            }

            return _bnc;
        }

        /// <summary>
        /// Incremented on entry to dde_OnRequestData and decremented in its finally block.
        /// </summary>
        volatile int opcount = 0;

        /// <summary>
        /// Returns the text value for one DDE request. The symbol is registered first, then static
        /// fields come from Marketdata.Symbols, the SELIC fields from SelicProvider, and live trade
        /// and minibook fields from ReceivedData. Every failure or unknown field yields an empty
        /// string.
        /// </summary>
        string dde_OnRequestData(string topico, string item)
        {
            // While disposing, the request is answered empty before any translation, registration
            // or lookup.
            if (_Disposing)
                return "";
            opcount++;
            try
            {
                RequestInfo ri = ExtractInfo(topico, item);
                // Registration runs before any field is resolved, so a first request registers the
                // symbol with Marketdata even though it has no stored data yet and its answer is
                // empty.
                if (MinibookFieldNames.Contains(ri.Field.ToString()))
                {
                    // Minibook registrations use the symbol plus "M" as key (ABC becomes ABCM), so
                    // one symbol can be registered once for trades and once for minibook.
                    if (Symbols.TryAdd(ri.Symbol + "M", 0))
                    {
                        Marketdata.RegisterMini(ri.Symbol, false);
                    }
                }
                else
                {
                    if (Symbols.TryAdd(ri.Symbol, 0))
                    {
                        LogProvider.Add(LogProvider.LogEntryType.Information, " Requisitando símbolo " + ri.Symbol);
                        Marketdata.RegisterTrade(ri.Symbol, false, true);
                    }
                }

                // Static descriptive fields return from inside this chain and never reach
                // ReceivedData. Each does a case-insensitive match on Ativo and takes the first
                // hit. TIT falls back to the symbol itself when nothing matches, and the others
                // fall back to an empty string.
                if (ri.Field == FieldDescs.TIT)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.Nome).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return ri.Symbol;
                }
                else if (ri.Field == FieldDescs.BDE)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.DiasUteisParaVencimento?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.FOQ)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.FormaDeCotacao?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.IOO)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.IndicacaoDeOpcao?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.PEO)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.PrecoExercicioOpcoes?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.DEO)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.DataDeVencimento?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.SET)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.Setor?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.SUS)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.SubSetor?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.SEG)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.Segmento?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.LOT)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.LotePadrao?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.POO)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.PapelObjeto?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.TIP)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.Tipo?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.ISI)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.ISIN?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.BOL)
                {
                    if (string.IsNullOrEmpty(ri.Symbol))
                        return "";
                    var n = (from x in Marketdata.Symbols
                             where x.Ativo.ToUpper() == ri.Symbol.ToUpper()
                             select x.Mercado?.ToString()).FirstOrDefault();
                    if (n != null)
                        return n.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    return "";
                }
                else if (ri.Field == FieldDescs.VH)
                {
                    // VH does not return here: the symbol, field and index are recorded with
                    // CustomFieldsHelper so that Advise re-advises them when Last changes, and the
                    // request then falls through to the ReceivedData branch, which computes the
                    // value.
                    CustomFieldsHelper.Add(ri.Symbol, ri.Field, ri.Index);
                }
                else if (ri.Symbol == "SELIC")
                {
                    if (ri.Field == FieldDescs.ULT)
                        return SelicProvider.GetSelic().ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    else if (ri.Field == FieldDescs.DAT)
                    {
                        return SelicProvider.GetDate().ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    }
                }

                // Live fields exist only after Advise stored data for the symbol, keyed by the
                // same trimmed stock name.
                if (ReceivedData.ContainsKey(ri.Symbol))
                {
                    Trade t = ReceivedData[ri.Symbol].Tick;
                    Minibook m = ReceivedData[ri.Symbol].Minibook;
                    // Trade fields are tried only when a trade was stored; a field not matched
                    // here falls through to the minibook check below.
                    if (t != null)
                    {
                        if (ri.Field == FieldDescs.ULT)
                            return t.Last.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.ABE)
                            return t.Open.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.MAX)
                            return t.High.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.MIN)
                            return t.Low.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.FEC)
                            return t.PreviousClose.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.NEG)
                            return t.OrderNumber.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.QTT)
                            return t.TotalVolume.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.QUL)
                            return t.TradeVolume.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.VFT)
                            return t.TotalFinancialVolume.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.VFU)
                            return t.TradeFinancialVolume.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        else if (ri.Field == FieldDescs.SEC)
                            return t.SellerBroker;
                        else if (ri.Field == FieldDescs.BUC)
                            return t.BuyerBroker;
                        else if (ri.Field == FieldDescs.SEL)
                            return GetBroker().Convert(t.SellerBroker).ToString();
                        else if (ri.Field == FieldDescs.BUY)
                            return GetBroker().Convert(t.BuyerBroker).ToString();
                        else if (ri.Field == FieldDescs.VAR)
                        {
                            // Percent change from previous close: Last 10.5 and PreviousClose 10
                            // give (1.05 - 1) * 100 = 5, formatted as 5.00 in the current culture;
                            // a previous close of zero or less yields 0.00 rather than a division.
                            double p = 0;
                            if (t.PreviousClose > 0)
                                p = ((t.Last / t.PreviousClose) - 1) * 100;
                            return p.ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture);
                        }
                        else if (ri.Field == FieldDescs.VAP)
                        {
                            // Absolute change: Last 10.5 and PreviousClose 10 give 0.50; a
                            // previous close of zero or less yields 0.00.
                            double p = 0;
                            if (t.PreviousClose > 0)
                                p = (t.Last - t.PreviousClose);
                            return p.ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture);
                        }
                        else if (ri.Field == FieldDescs.HOR || ri.Field == FieldDescs.DAT)
                        {
                            // HOR returns the full timestamp, while DAT returns only its date
                            // part, formatted as a DateTime at midnight.
                            if (ri.Field == FieldDescs.HOR)
                                return t.Timestamp.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else
                                return t.Timestamp.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        }
                        else if (ri.Field == FieldDescs.VH)
                        {
                            // Blocks this request for up to 15 seconds. If the task is still
                            // running, the answer is empty and the task is left to finish on its
                            // own. If it faulted, Wait throws and the outer handler logs the error
                            // and returns empty.
                            Task<double> t1 = Volatility.Calc(ri.Symbol, ri.Index, t.Last);
                            t1.Wait(15000);
                            try
                            {
                                if (t1.IsCompleted)
                                    return t1.Result.ToString("N10", System.Threading.Thread.CurrentThread.CurrentCulture);
                                else return "";
                            }
                            catch
                            {
                                return "";
                            }
                        }
                    }
                    // Minibook levels are 1-based and found by their order value, not by list
                    // position, so an index below one or a level not present answers empty.
                    if (m != null)
                    {
                        if (ri.Index < 1)
                            return "";
                        MinibookItem mi = GetMinibookItem(m, ri.Index);
                        if (mi != null)
                        {
                            if (ri.Field == FieldDescs.OCP)
                                return mi.BestBidPrice.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else if (ri.Field == FieldDescs.OVD)
                                return mi.BestAskPrice.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else if (ri.Field == FieldDescs.QOC)
                                return mi.TotalQuantityBids.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else if (ri.Field == FieldDescs.QOV)
                                return mi.TotalQuantityAsks.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else if (ri.Field == FieldDescs.NOC)
                                return mi.NumberOfBids.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                            else if (ri.Field == FieldDescs.NOV)
                                return mi.NumberOfAsks.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                        }
                    }
                }
                return "";
            }
            catch (Exception er)
            {
                // When the bridge reports it is not registered (matched by comparing the message
                // with the library resource), it is registered again and this request answers
                // empty; every other error is logged.
                if (er is InvalidOperationException && er.Message.Equals(tzDDE.Properties.Resources.NotRegisteredMessage))
                {
                    if (!getDDE().IsRegistered)
                        getDDE().Register();
                }
                else
                    LogProvider.Add(LogProvider.LogEntryType.Error, er.Message);
                return "";
            }
            finally
            {
                // Keeps the counter from dropping below zero.
                if (opcount > 0)
                    opcount--;
            }
        }

        /// <summary>
        /// Sends one advise per identifier from MakeDDEIdent, with the item text uppercased, so
        /// every alias form of the field is notified.
        /// </summary>
        private void ConvertAndAdvise(string Symbol, FieldDescs Field, int Id)
        {
            if (_Disposing)
                return;
            DDEident[] arrDde = MakeDDEIdent(Symbol, Field, Id);
            foreach (DDEident item in arrDde)
            {
                getDDE().Advise(item.Topic, item.Item.ToUpper());
            }
        }

        /// <summary>
        /// Linear search by order; returns null when no item carries that order.
        /// </summary>
        private MinibookItem GetMinibookItem(Minibook m, int order)
        {
            for (int i = 0; i < m.Items.Count; i++)
            {
                if (m.Items[i].order == order)
                    return m.Items[i];
            }
            return null;
        }

        /// <summary>
        /// Completes a new minibook in place before it is stored. Levels the previous book had but
        /// the update lacks are copied over, and then, only when fewer than five items remain, each
        /// missing order from 1 to 5 gets an empty item. Stored books therefore always have a
        /// non-null Items list. An update with 1 and 3, over an old book with 1 and 2, becomes 1,
        /// 3, 2, then 4 and 5 are appended.
        /// </summary>
        private void FillMinibook(Minibook old, Minibook m)
        {
            if (m == null)
                return;
            if (m.Items == null)
                m.Items = new List<MinibookItem>();

            if (old != null)
            {
                for (int i = 0; i < old.Items.Count; i++)
                {
                    if (GetMinibookItem(m, old.Items[i].order) == null) //não existe
                    {
                        m.Items.Add(old.Items[i]);
                    }
                }
            }
            if (m.Items.Count < 5)
            {
                for (int i = 1; i < 6; i++)
                {
                    bool zerar = true;
                    for (int j = 0; j < m.Items.Count; j++)
                    {
                        if (m.Items[j].order == i)
                        {
                            zerar = false;
                        }
                    }
                    if (zerar)
                    {
                        // Inserting at i - 1 is always in range, because every order below i is
                        // already present by this step, so the list holds at least i - 1 items.
                        m.Items.Insert(i - 1, new MinibookItem { order = (byte)i });
                    }
                }
            }
        }

        /// <summary>
        /// Stores the update, then advises each changed field. The old trade and book are captured
        /// before being overwritten, and a new book is merged with the old one before storage so
        /// the level comparisons below see merged data. A call where both arguments are null does
        /// nothing.
        /// </summary>
        private void Advise(Trade t, Minibook m)
        {
            string symbol = "";
            if (t != null)
                symbol = t.Stock.Trim();
            else if (m != null)
                symbol = m.Stock.Trim();
            else
                return;

            Trade oldT = null;
            Minibook oldM = null;
            if (ReceivedData.ContainsKey(symbol))
            {
                oldT = ReceivedData[symbol].Tick;
                oldM = ReceivedData[symbol].Minibook;
                if (t != null)
                    ReceivedData[symbol].Tick = t;
                if (m != null)
                {
                    FillMinibook(oldM, m);
                    ReceivedData[symbol].Minibook = m;
                }
            }
            else
            {
                ReceivedDataItem rdi = new ReceivedDataItem();
                rdi.Tick = t;
                if (m != null)
                    FillMinibook(null, m);
                rdi.Minibook = m;
                ReceivedData.Add(symbol, rdi);
            }

            bool bTrade = false;
            bool bMinibook = false;

            // With no earlier trade or book for the symbol, every field is advised; this also
            // holds when the symbol was stored from the other kind of event only.
            if (oldT == null)
                bTrade = true;
            if (oldM == null)
                bMinibook = true;

            if (t != null)
            {
                if (bTrade || t.Stock != oldT.Stock)
                    ConvertAndAdvise(symbol, FieldDescs.NOM, 0);
                if (bTrade || t.OrderNumber != oldT.OrderNumber)
                    ConvertAndAdvise(symbol, FieldDescs.NEG, 0);
                if (bTrade || t.TotalVolume != oldT.TotalVolume)
                    ConvertAndAdvise(symbol, FieldDescs.QTT, 0);
                if (bTrade || t.TotalFinancialVolume != oldT.TotalFinancialVolume)
                    ConvertAndAdvise(symbol, FieldDescs.VFT, 0);
                // HOR and DAT both derive from Timestamp, so any timestamp change advises both.
                if (bTrade || t.Timestamp != oldT.Timestamp)
                    ConvertAndAdvise(symbol, FieldDescs.HOR, 0);
                if (bTrade || t.Timestamp != oldT.Timestamp)
                    ConvertAndAdvise(symbol, FieldDescs.DAT, 0);
                if (bTrade || t.Open != oldT.Open)
                    ConvertAndAdvise(symbol, FieldDescs.ABE, 0);
                if (bTrade || t.High != oldT.High)
                    ConvertAndAdvise(symbol, FieldDescs.MAX, 0);
                if (bTrade || t.Low != oldT.Low)
                    ConvertAndAdvise(symbol, FieldDescs.MIN, 0);
                if (bTrade || t.PreviousClose != oldT.PreviousClose)
                    ConvertAndAdvise(symbol, FieldDescs.FEC, 0);
                if (bTrade || t.TradeVolume != oldT.TradeVolume)
                    ConvertAndAdvise(symbol, FieldDescs.QUL, 0);
                if (bTrade || t.TradeFinancialVolume != oldT.TradeFinancialVolume)
                    ConvertAndAdvise(symbol, FieldDescs.VFU, 0);
                // SEL and SEC both follow the seller broker (SEL as converted through
                // BrokerNickNameConverter, SEC as the raw value); BUY and BUC do the same for the
                // buyer.
                if (bTrade || t.SellerBroker != oldT.SellerBroker)
                    ConvertAndAdvise(symbol, FieldDescs.SEL, 0);
                if (bTrade || t.BuyerBroker != oldT.BuyerBroker)
                    ConvertAndAdvise(symbol, FieldDescs.BUY, 0);
                if (bTrade || t.SellerBroker != oldT.SellerBroker)
                    ConvertAndAdvise(symbol, FieldDescs.SEC, 0);
                if (bTrade || t.BuyerBroker != oldT.BuyerBroker)
                    ConvertAndAdvise(symbol, FieldDescs.BUC, 0);
                // VAR and VAP are derived from Last, and every custom field registered for the
                // symbol, such as a VH requested earlier, is re-advised with its own index.
                if (bTrade || t.Last != oldT.Last)
                {
                    ConvertAndAdvise(symbol, FieldDescs.ULT, 0);
                    ConvertAndAdvise(symbol, FieldDescs.VAR, 0);
                    ConvertAndAdvise(symbol, FieldDescs.VAP, 0);
                    List<CustomFieldsHelper.RegisterItem> registersVH = CustomFieldsHelper.Get(symbol);
                    if (registersVH != null)
                    {
                        foreach (var rgVH in registersVH)
                        {
                            ConvertAndAdvise(symbol, rgVH.Field, rgVH.Index);
                        }
                    }
                }
            }
            if (m != null)
            {
                // Each level is compared with the level of the same order in the previous book. A
                // first book, or a level the old book lacked, advises all six fields. Levels
                // copied in by FillMinibook compare equal to themselves and are not re-advised.
                for (int i = 0; i < m.Items.Count; i++)
                {
                    // The try wraps each level on its own, so a failure advising one level does
                    // not skip the rest; the re-register handling matches the request path.
                    try
                    {
                        MinibookItem mi = null;
                        if (oldM != null)
                        {
                            mi = GetMinibookItem(oldM, m.Items[i].order);
                        }
                        int miOrder = m.Items[i].order;
                        if (bMinibook || mi == null || m.Items[i].BestAskPrice != mi.BestAskPrice)
                            ConvertAndAdvise(symbol, FieldDescs.OVD, miOrder);
                        if (bMinibook || mi == null || m.Items[i].BestBidPrice != mi.BestBidPrice)
                            ConvertAndAdvise(symbol, FieldDescs.OCP, miOrder);
                        if (bMinibook || mi == null || m.Items[i].NumberOfAsks != mi.NumberOfAsks)
                            ConvertAndAdvise(symbol, FieldDescs.NOV, miOrder);
                        if (bMinibook || mi == null || m.Items[i].NumberOfBids != mi.NumberOfBids)
                            ConvertAndAdvise(symbol, FieldDescs.NOC, miOrder);
                        if (bMinibook || mi == null || m.Items[i].TotalQuantityAsks != mi.TotalQuantityAsks)
                            ConvertAndAdvise(symbol, FieldDescs.QOV, miOrder);
                        if (bMinibook || mi == null || m.Items[i].TotalQuantityBids != mi.TotalQuantityBids)
                            ConvertAndAdvise(symbol, FieldDescs.QOC, miOrder);
                    }
                    catch (Exception er)
                    {
                        if (er is InvalidOperationException && er.Message.Equals(tzDDE.Properties.Resources.NotRegisteredMessage))
                        {
                            if (!getDDE().IsRegistered)
                                getDDE().Register();
                        }
                        else
                            LogProvider.Add(LogProvider.LogEntryType.Error, er.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Overloads used by the event handlers: each passes only one kind of update, so
        /// Advise(Trade, Minibook) always takes the symbol from the non-null argument.
        /// </summary>
        private void Advise(Minibook m)
        {
            Advise(null, m);
        }

        private void Advise(Trade t)
        {
            Advise(t, null);
        }

        /// <summary>
        /// The flag is set first so that requests and advises racing with disposal return early.
        /// Removing fresh delegate instances works because delegate equality compares target and
        /// method.
        /// </summary>
        public void Dispose()
        {
            _Disposing = true;
            Marketdata.TradeArrived -= new TradeDelegate(SydaZo_TradeArrived);
            Marketdata.MinibookArrived -= new MinibookDelegate(SydaZo_MinibookArrived);
            ServerBridge.Dispose();
            ServerBridge = null;
        }
    }
}
