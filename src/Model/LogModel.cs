/*
 * Collects text for two logs, a project log and a report log, along with a description, and
 * appends only entries that are not already present.
 */
namespace TELTAFEN.Model
{
    internal sealed class LogModel
    {
        #region Private Variables

        private string _logProject;
        private string _logReport;
        private string _description;

        #endregion

        #region Public Properties

        public string LogProject => _logProject;
        public string LogReport => _logReport;
        public string Description => _description;

        #endregion

        #region Constructors

        public LogModel()
        {
            this._description = "";
            this._logProject = "";
            this._logReport = "";
        }
        public LogModel(string description, string logProject = "", string logReport = "")
        {
            this._description = description;
            this._logProject = logProject;
            this._logReport = logReport;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// The check is a substring match, so an entry already contained inside a longer line is
        /// skipped, and an empty entry is never added; each added entry ends with a newline.
        /// </summary>
        public void AddToLogProject(string newLog)
        {
            if (!_logProject.Contains(newLog)) _logProject += newLog + "\n";
        }

        /// <summary>
        /// Follows the same rule as the project log.
        /// </summary>
        public void AddToLogReport(string newLog)
        {
            if (!_logReport.Contains(newLog)) _logReport += newLog + "\n";
        }

        #endregion

    }
}
