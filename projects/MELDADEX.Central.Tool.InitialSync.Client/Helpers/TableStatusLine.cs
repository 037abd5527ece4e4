/*
 * Keeps a growing history of status lines for one table. The constructor seeds the history with
 * one line, and each UpdateParameter overload clones the last line, changes the clone and appends
 * it. IsFinished and IsReported are flags that this class never sets itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Central.Tool.InitialSync.Client.Helpers
{
    public class TableStatusLine
    {
        public TableStatusLine(string tableName, string formatString, params object[] parameters)
        {
            TableName = tableName;
            StatusLines = new List<StatusLine>
            {
                new StatusLine(formatString, parameters),
            };
        }

        /// <summary>
        /// This list is publicly settable, so it can be replaced with an empty list, in which case
        /// every update silently does nothing.
        /// </summary>
        public List<StatusLine> StatusLines { get; set; }
        public string TableName { get; set; }
        public bool IsFinished { get; set; }
        public bool IsReported { get; set; }

        public void UpdateParameter(int index, object parameter, ConsoleStatus status)
        {
            // Updates always build on the newest line, so three calls on a fresh instance leave
            // four entries.
            var currentStatusLine = StatusLines.LastOrDefault();

            if (currentStatusLine == null)
                return;

            var newStatusLine = currentStatusLine.CloneStatusLine();

            newStatusLine.UpdateParameter(index, parameter, status);

            // The clone is appended rather than replacing the last entry, so earlier lines stay in
            // the list.
            StatusLines.Add(newStatusLine);
        }

        public void UpdateParameter(int index, object parameter)
        {
            var currentStatusLine = StatusLines.LastOrDefault();

            if (currentStatusLine == null)
                return;

            var newStatusLine = currentStatusLine.CloneStatusLine();

            newStatusLine.UpdateParameter(index, parameter);

            StatusLines.Add(newStatusLine);
        }

        public void UpdateParameter(ConsoleStatus status)
        {
            var currentStatusLine = StatusLines.LastOrDefault();

            if (currentStatusLine == null)
                return;

            var newStatusLine = currentStatusLine.CloneStatusLine();

            newStatusLine.Status = status;

            StatusLines.Add(newStatusLine);
        }
    }
}
