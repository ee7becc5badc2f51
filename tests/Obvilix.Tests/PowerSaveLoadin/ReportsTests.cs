extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Remoting.Messaging;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class ReportsTests
    {
        public ReportsTests()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        private static object Member(object owner, string name, params object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo field = owner.GetType().GetField(name, flags);
            if (field != null) return field.GetValue(owner);
            PropertyInfo property = owner.GetType().GetProperty(name, flags);
            if (property != null) return property.GetValue(owner);
            return owner.GetType().GetMethod(name, flags).Invoke(owner, args);
        }

        /// <summary>
        /// A user's click on the day in the calendar.
        /// </summary>
        private static void ClickDay(Pabo.Calendar.MonthCalendar calendar, DateTime day)
        {
            int index = (day - (DateTime)Member(calendar, "GridStart")).Days;
            Rectangle box = (Rectangle)Member(calendar, "DayRect", index);
            Member(calendar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0));
        }

        [Fact]
        public void NewReportDialogHandsOnTheChosenTypeAndDateRange()
        {
            ReportGenerationArgs args = new ReportGenerationArgs();
            DateTime today = DateTime.Today, first = new DateTime(today.Year, today.Month, 1);
            using (NewReportDialog dialog = new NewReportDialog(new List<ReportInfo>(), PSReportType.fullOperation, ref args, new List<ConsoleGroupInfo>()))
            {
                dialog.Show();
                ((ComboBox)Member(dialog, "cmbReportType")).SelectedValue = "SavingByPowerPlan";
                ClickDay((Pabo.Calendar.MonthCalendar)Member(dialog, "calenderFrom"), first);
                ClickDay((Pabo.Calendar.MonthCalendar)Member(dialog, "calenderTo"), today);

                ((Button)Member(dialog, "btnOK")).PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal(PSCustomReportType.customPolicy, args.m_ePSCustomReportType);
            Assert.Equal(first, args.m_dtFrom);
            Assert.Equal(today, args.m_dtTo.Date);
            Assert.EndsWith(PowerSaveResourceMgr.GetString("tag_nrd_FullOperation"), args.m_reportName);
        }

        [Theory]
        [InlineData(PSReportType.auditOnly, "<powersavereport", "Audit Only Report:")]
        [InlineData(PSReportType.systemActivity, "<systemactivity", "System activity from")]
        public void EachReportTypeIsFiledAsXmlAndTheHtmlOfItsTransform(PSReportType type, string xmlMark, string htmlMark)
        {
            PsHost console, reports;
            ICoreConsole owner = PsHost.Of<ICoreConsole>(out console);
            console.Values["GetServerLoadinConfiguration"] = new PowerSaveServerConfiguration(true);
            console.Values["ReportManager"] = PsHost.Of<IReportManager>(out reports);
            ReportGenerationArgs args = new ReportGenerationArgs();
            args.m_psReportType = type;
            args.m_reportId = new ReportId();
            args.m_reportInfo = new ReportInfo();
            args.m_reportInfo.DisplayName = "Week 12";

            new ServerBasedReportHandler(owner, null, args, new Dictionary<string, List<WorkstationId>>(), new List<string>()).StartReportGeneration();

            for (int i = 0; i < 100 && console.CallsTo("FinalizeReport").Count == 0; i++) Thread.Sleep(100);
            List<IMethodCallMessage> files = reports.CallsTo("AddFileContents");
            Assert.Equal(2, files.Count);
            Assert.Contains(xmlMark, (string)files[0].Args[1]);
            Assert.Contains(htmlMark, (string)files[1].Args[1]);
            Assert.Equal(@"\Week 12.htm", files[1].Args[2]);
        }
    }
}
