/*
 * Runs a command, keeps or restores its raw text, and parses that text line by line into a list of
 * T objects. A caller calls Init, then optionally ClosingFindModeOn, then Begin and one Add per
 * property name. Begin must come before Add because it creates the NameFinder, and
 * ClosingFindModeOn must come before Begin because its flag is passed to the NameFinder when it is
 * created. Read runs the pipeline: execute, save, load on empty, split and parse. Registered
 * actions fill CurrentTResult, and each record boundary reported by NameFinder moves it into
 * Results.
 */
namespace CYRORIO.macOS.Common
{
    /// <summary>
    /// Обеспечивает получение и парсинг данных процесса
    /// Работа на основе PropertyName -> Action передается через NameFinder
    /// </summary>
    public class Reader<T> : Root.Common
    where T : new()
    {
        public string ReaderName { get; set; }

        public Action? Initialization { get; set; }

        public string Command { get; set; }
        public string Arguments { get; set; }

        /// <summary>
        /// Сырые данные получаемые от исполняемого процесса
        /// </summary>
        public string[] RawDataAsArray { get; set; }

        public string RawData { get; set; } = string.Empty;

        public Root.RawSaver RawSaver { get; set; }

        /// <summary>
        /// True until the first successful save. Without UseDiskForPrevDataSaving the raw output is
        /// saved once per reader instance; with it, it is saved on every Read.
        /// </summary>
        public bool OnceRecordFlag { get; set; } = true;
        public bool UseDiskForPrevDataSaving { get; set; }

        private bool _ClosingFindModeOn;

        /// <summary>
        /// Текущий парсемый объект
        /// </summary>
        public T CurrentTResult { get; set; } = new T();

        /// <summary>
        /// Результаты в объектной форме
        /// </summary>
        public List<T> Results { get; set; } = new List<T>();

        public Reader(Root.Common common, string readername) : base(common)
        {
            ReaderName = readername;
            RawSaver = new Root.RawSaver(this, ReaderName);
        }

        /// <summary>
        /// Предварительные параметры
        /// </summary>
        public void Init(string command, string arguments, Action initialization, bool useDiskForPrevDataSaving = false)
        {
            Command = command;
            Arguments = arguments;
            Initialization = initialization;
            UseDiskForPrevDataSaving = useDiskForPrevDataSaving;
        }

        // чтение сырых данных из источника
        private void RawDataReadFromSource()
        {
            try
            {
                RawData = new ProcessExecutor(this).Start(Command, Arguments);
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void RawDataSaveIfAllowed()
        {
            if (OnceRecordFlag || UseDiskForPrevDataSaving)
                if (!string.IsNullOrEmpty(RawData))
                {
                    if (RawSaver.Save(RawData))
                    {
                        OnceRecordFlag = false;
                        Information($"{Command} {Arguments} Raw saving successed. Flags: OnceRecordFlag = {OnceRecordFlag} UseDiskForPrevDataSaving = {UseDiskForPrevDataSaving}");
                    }
                    else
                        Information($"{Command} {Arguments} Warning: RawData is null or empty, but raw saving error! Flags: OnceRecordFlag = {OnceRecordFlag} UseDiskForPrevDataSaving = {UseDiskForPrevDataSaving} ");
                }
                else
                    Information($"{Command} {Arguments} Warning: RawData is null or empty, raw is not saving! Flags: OnceRecordFlag = {OnceRecordFlag} UseDiskForPrevDataSaving = {UseDiskForPrevDataSaving} ");
        }

        public void RawDataLoadIfAllowed()
        {
            // The saved raw text is used only when disk saving is on and the command gave nothing,
            // so parsing can fall back on the last saved output.
            if (UseDiskForPrevDataSaving && string.IsNullOrEmpty(RawData))
            {
                var tmp = RawSaver.Load();
                if (!string.IsNullOrEmpty(tmp))
                {
                    RawData = tmp;
                    Information(Command + " " + Arguments + " " + $"Last RawData is null or empty. Raw loading successed ");
                }
                else
                {
                    Information(Command + " " + Arguments + " " + $"Warning: Last RawData is null or empty. Error Raw loading from disk! ");
                }
            }
        }

        public void RawDataParsing()
        {
            // Splits on \n only, so any \r stays at the end of each line. Initialization is
            // invoked once before the first record and again after each record is stored.
            RawDataAsArray = RawData.Split("\n");
            Initialization?.Invoke();
            StartResultsParsing();
        }

        /// <summary>
        /// Static in a generic class, so one lock is shared by all readers with the same T and
        /// their Reads run one at a time.
        /// </summary>
        public static object _ReadLocker = new object();

        public T[] Read()
        {
            lock (_ReadLocker)
            {
                try
                {
                    Results.Clear();
                    RawDataReadFromSource();
                    RawDataSaveIfAllowed();
                    RawDataLoadIfAllowed();
                    RawDataParsing();
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
                // Retries once when nothing was parsed. The retry runs outside the try, so an
                // exception there leaves Read; a second empty result is returned as an empty
                // array.
                if (Results.Count == 0)
                {
                    Information($"WARNING! Results is 0. Read repeat..");
                    Results.Clear();
                    RawDataReadFromSource();
                    RawDataSaveIfAllowed();
                    RawDataLoadIfAllowed();
                    RawDataParsing();
                }
                return Results.ToArray();
            }
        }

        public Reader<T> ClosingFindModeOn()
        {
            _ClosingFindModeOn = true;
            return this;
        }

        public NameFinder NameFinder { get; set; } = null;

        public Reader<T> Begin()
        {
            NameFinder = new NameFinder(_ClosingFindModeOn);
            return this;
        }

        public Reader<T> Add(string propertyName, Action<string> foundAction, NameFinderRecordType type = NameFinderRecordType.Undefined)
        {
            NameFinder.Add(propertyName, foundAction, type);
            return this;
        }

        int _ShiftInTheTextResults = 0;
        /// <summary>
        /// Each line index is passed to NameFinder.Find together with the whole array. When a
        /// record boundary is reported, the filled object is stored and a new one is started. The
        /// object still being filled when the lines run out is not added to Results here.
        /// </summary>
        public void StartResultsParsing()
        {
            // построчный разбор
            _ShiftInTheTextResults = 0;
            while (_ShiftInTheTextResults < RawDataAsArray.Length)
            {
                NameFinder.Find(RawDataAsArray, _ShiftInTheTextResults);

                if (NameFinder.NextRecordFound)
                {
                    Results.Add(CurrentTResult);
                    CurrentTResult = new T();
                    Initialization?.Invoke();
                    // Outside closing mode the index is stepped back, so after the increment the
                    // same line is searched again for the new record. In closing mode parsing
                    // moves on to the next line.
                    if (!_ClosingFindModeOn)
                        _ShiftInTheTextResults--;
                }
                _ShiftInTheTextResults++;
            }
        }
    }
}
