using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core console connected to one core server: the host of a loadin on the console side.
    /// Calls from other threads go through its ISynchronizeInvoke members.
    /// </summary>
    public interface ICoreConsole : ICoreBase, ISynchronizeInvoke
    {
        IReportManager ReportManager { get; }

        IEnumerable<ReportInfo> CurrentReports { get; }

        bool ConnectedToServer { get; }

        string CoreServerNodeName { get; }

        /// <summary>
        /// Id of the connected core server; null before its status has been read.
        /// </summary>
        UniqueId ServerId { get; }

        ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product);

        ServerLoadinConfiguration GetServerLoadinConfiguration(ProductId product);

        ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage);

        void UpdateReportStatus(ReportId id, int percentDone);

        void FinalizeReport(ReportId id);

        void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler);

        void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler);

        DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon);

        DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        DialogResult ShowCommonDialog(CommonDialog commonDlg);

        DialogResult ShowDialog(CoreForm dlgForm);

        void ShowHelp(string chmUri);

        IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType);

        void SelectScopeNode(ScopeNodeId nodeId);

        void SelectScopeNode(IConsoleScopeNode scopeNode);
    }

    /// <summary>
    /// Called when the user cancels a report that is being generated.
    /// </summary>
    public delegate void ReportCancelledHandler(object sender, ReportCancelledEventArgs args);
}
