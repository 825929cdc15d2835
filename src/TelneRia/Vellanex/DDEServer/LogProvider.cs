/*
 * Records log entries in a bindable collection and appends them to one text file per day under the
 * local application data folder. Add stamps each entry with the current time and, once a
 * Dispatcher is set, queues AddDate on it; otherwise AddDate runs at once on the caller. AddDate
 * updates LogEntries, keeps the static LogWriter open on the current day's file, and passes error
 * entries to TooltipPresenter when one is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;

namespace Vellanex.DDEServer
{
    public class LogProvider
    {
        /// <summary>
        /// A UI Dispatcher for all Log operations
        /// </summary>
        public static Dispatcher Dispatcher = null;

        /// <summary>
        /// Instance of Thelogger
        /// </summary>
        public static StreamWriter LogWriter = null;
        /// <summary>
        /// Path of the file LogWriter is open on; compared with today's path to detect a day
        /// change.
        /// </summary>
        static string LogFileName = null;

        /// <summary>
        /// Presenter that shows a tooltip on the notification area for error entries
        /// </summary>
        public static ITooltipPresenter TooltipPresenter = null;

        /// <summary>
        /// Observable Collection of all Log entries
        /// </summary>
        /// <value>The log entries.</value>
        public static ObservableCollection<LogEntry> LogEntries = new ObservableCollection<LogEntry>();

        public enum LogEntryType { Information, Error };
        public class LogEntry : INotifyPropertyChanged
        {
            #region Properties
            private LogEntryType _type;
            public LogEntryType Type
            {
                get { return _type; }
                set
                {
                    _type = value;
                    NotifyChange("Type");
                    // Image derives from the type, so listeners are told it changed as well.
                    NotifyChange("Image");
                }
            }

            private DateTime _date;
            public DateTime Date
            {
                get { return _date; }
                set
                {
                    _date = value;
                    NotifyChange("Date");
                    // FormattedDate derives from the date, so it is announced too.
                    NotifyChange("FormattedDate");
                }
            }
            /// <summary>
            /// Picks the icon path from _type; assignments are ignored.
            /// </summary>
            public string Image
            {
                get
                {
                    if (_type == LogEntryType.Error)
                        return "Images24/Interface-54.png";
                    else
                        return "Images24/Status-8.png";
                }
                set
                {

                }
            }
            public string FormattedDate
            {
                get
                {
                    return this._date.ToString();
                }
                set
                {

                }
            }

            private string _description;
            public string Description
            {
                get { return _description; }
                set
                {
                    _description = value;
                    NotifyChange("Description");
                }
            }
            #endregion

            #region OnPropertyChanged Event
            private void NotifyChange(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
            #endregion
        }

        public delegate void AddDelegate(LogEntryType type, DateTime date, string description);
        /// <summary>
        /// Created once from AddDate on the first queued call and reused for every later one.
        /// </summary>
        public static AddDelegate OnAdd = null;
        public static void Add(LogEntryType type, string description)
        {
            if (Dispatcher != null)
            {
                if (OnAdd == null)
                    OnAdd = new AddDelegate(AddDate);
                // BeginInvoke queues the call without waiting, and the timestamp is taken here, at
                // call time, not when the dispatcher runs it.
                Dispatcher.BeginInvoke(OnAdd, new object[] { type, DateTime.Now, description });
            }
            else//executing in testing enviroment
                AddDate(type, DateTime.Now, description);
        }
        public static void AddDate(LogEntryType type, DateTime date, string description)
        {
            // When a Dispatcher is set this runs on it, which is where the collection is changed.
            LogEntries.Add(new LogEntry() { Type = type, Date = date, Description = description });
            var folder = FolderLog;

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            // The name comes from today's date as four-digit year, month and day, not from the
            // entry's date, so an entry queued before midnight and written after it lands in the
            // new day's file.
            var FileName = Path.Combine(folder, DateTime.Today.ToString("yyyyMMdd") + ".log");

            // The writer is kept until the date changes, then the new day's file is opened.
            if (LogWriter == null || LogFileName != FileName)
            {
                LogWriter?.Dispose();
                LogFileName = FileName;
                // OpenOrCreate followed by seeking to the end appends to an existing day file;
                // ReadWrite sharing lets other readers and writers open it meanwhile.
                FileStream fs = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                fs.Seek(0, SeekOrigin.End);
                LogWriter = new StreamWriter(fs);
            }
            LogWriter.WriteLine((type == LogEntryType.Information ? "Info" : "Erro") + "\t" + date.ToString() + "\t" + description);
            // Flushing after each line puts every entry on disk at once rather than when the
            // writer is closed.
            LogWriter.Flush();
            if (type == LogEntryType.Error && TooltipPresenter != null)
                TooltipPresenter.ShowTooltip(description, type);
        }

        /// <summary>
        /// Both paths are recomputed on each access; the log folder sits inside Folder.
        /// </summary>
        public static String Folder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Vellanex\\TelneRia"); } }
        public static String FolderLog { get { return Path.Combine(Folder, "Log"); } }

        public interface ITooltipPresenter
        {
            void ShowTooltip(String texto, LogEntryType type);
        }
    }
}
