/*
 * One console line: a composite format string and the values of its slots ({0}, {1} ...), with a
 * status that sets its colour. Clones copy the slot values, so a clone can change without
 * changing the line it came from.
 */
namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public class StatusLine
    {
        public StatusLine(string formatString, params object[] parameters)
        {
            FormatString = formatString;
            Parameters = parameters ?? new object[0];
        }

        public string FormatString { get; }
        public object[] Parameters { get; }
        public ConsoleStatus Status { get; set; }

        public StatusLine CloneStatusLine()
        {
            return new StatusLine(FormatString, (object[])Parameters.Clone()) { Status = Status };
        }

        public void UpdateParameter(int index, object parameter, ConsoleStatus status)
        {
            UpdateParameter(index, parameter);
            Status = status;
        }

        public void UpdateParameter(int index, object parameter)
        {
            Parameters[index] = parameter;
        }

        /// <summary>A line without slot values is shown as it is, braces included.</summary>
        public override string ToString()
        {
            return Parameters.Length == 0 ? FormatString : string.Format(FormatString, Parameters);
        }
    }
}
