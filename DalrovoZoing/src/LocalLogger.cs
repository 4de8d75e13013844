namespace Dalrovo.Zoing {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Writes every event as one line, such as "Skin_Plain: ", through the line writer, and hands
    /// benchmark data to the benchmark logger.
    /// </summary>
    public class LocalLogger : ZoingLogger {
        private readonly Action<string> _writeLine;
        private readonly Action<string, string> _benchmarkLogger;

        public LocalLogger(Action<string> writeLine, Action<string, string> benchmarkLogger) {
            _writeLine = writeLine;
            _benchmarkLogger = benchmarkLogger;
        }

        public override void LogBenchmarkData(string filename, string text) {
            _benchmarkLogger(filename, text);
        }

        public override void LogLocally(string name, Dictionary<string, string> data) {
            _writeLine(data == null ? name : name + ": " + string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)));
        }

        protected override void DoLogEvent(string name, Dictionary<string, string> data) {
            LogLocally(name, data);
        }
    }
}
