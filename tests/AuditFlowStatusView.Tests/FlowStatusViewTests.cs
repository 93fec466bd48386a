/*
 * Drives FlowStatusView as the portal does: the view gets a Site wrapping a login, its part
 * control is docked in a shown Form, and either a portal message or a task item selects the
 * instance to show. Results appear in the part's GraphControl and info Label after the call
 * returns. Each test therefore runs the Windows message loop through Pump until the expected text
 * shows up or time runs out, and only then asserts. The graph's Text must equal the release's
 * model string, which shows which instance was loaded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Audit.AuditFlowStatusView;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Portal.Framework.MainFrames;
using UFIDA.U8.Workflow.GraphLib.UI;
using UFIDA.U8.WorkFlow.WorkList.Common;
using Xunit;

namespace AuditFlowStatusView.Tests
{
    /// <summary>The view as the portal (and examples/PortalHost) joins it: a site with the signed-in login, its control in a window.</summary>
    [Collection("SqlServer")]
    public class FlowStatusViewTests
    {
        private readonly SqlServerFixture _db;
        private readonly clsLogin _login;

        public FlowStatusViewTests(SqlServerFixture db)
        {
            _db = db;
            _login = LoginInfoTests.NewLogin("PROVIDER=SQLOLEDB;" + db.ConnString);
            // Empties the static LoginInfo, so a login left by another test class can't supply
            // what the view should get from its Site.
            LoginInfo.setLoginInfo("", "", "", "", "", "", "", "", "", "");
        }

        [Fact]
        public void DocumentMessageShowsThatInstancesModelAndState()
        {
            string model;
            Guid piid = AddInstance(out model);
            FlowStatusView view = new FlowStatusView { site = new Site(_login) };
            using (Form form = Show(view.CreatePartControl()))
            {
                // The PIID arrives here as a child element; the next test sends it as an
                // attribute.
                view.ReceiveMessage(DocumentMessage("<Message><PIID>" + piid + "</PIID></Message>"));

                Pump(() => Graph(form).Text != "");
                Assert.Equal(model, Graph(form).Text);
                // AddInstance stores the starter name and flag 2, which the info label must show.
                Assert.Contains("by Zhang", Info(form).Text);
                Assert.Contains("State: 2", Info(form).Text);
            }
        }

        [Fact]
        public void ViewOpenedFromTaskShowsTheTasksInstanceAndIgnoresDocuments()
        {
            string model, other;
            Guid piid = AddInstance(out model);
            Guid otherPiid = AddInstance(out other);
            FlowStatusView view = new FlowStatusView(_login, new TaskItem { PIID = piid.ToString() }) { site = new Site(_login) };
            Assert.Same(_login, view.Login);
            using (Form form = Show(view.CreatePartControl()))
            {
                Pump(() => Graph(form).Text != "");
                view.ReceiveMessage(DocumentMessage("<Message PIID=\"" + otherPiid + "\"/>"));
                // Pumps for a fixed 300 ms with no exit condition, giving a wrongly accepted
                // document time to replace the graph before the check.
                Pump(() => false, 300);

                Assert.Equal(model, Graph(form).Text);
            }
        }

        [Fact]
        public void MessageWithoutPiidShowsThatAndThrowsNothing()
        {
            FlowStatusView view = new FlowStatusView { site = new Site(_login) };
            using (Form form = Show(view.CreatePartControl()))
            {
                // ReceiveMessage must report the message as handled even when it names no
                // instance.
                Assert.True(view.ReceiveMessage(DocumentMessage("<Message/>")));

                Pump(() => Info(form).Text != "");
                Assert.Equal("This document has no audit flow.", Info(form).Text);
                Assert.Equal("", Graph(form).Text);
            }
        }

        private Guid AddInstance(out string model)
        {
            Guid pdid = Guid.NewGuid(), piid = Guid.NewGuid();
            model = SqlServerFixture.NewModel();
            _db.AddRelease("Table_WorkFlowRelease", pdid, Guid.NewGuid(), 1, 3, model);
            _db.AddInstance(piid, pdid, 1, "Zhang", 2);
            return piid;
        }

        /// <summary>
        /// Wraps the XML as the CurrentDocChanged portal message that the document tests send.
        /// </summary>
        private static IMessage DocumentMessage(string xml) { return new PortalMessage("CurrentDocChanged", xml); }

        /// <summary>
        /// DoEvents lets the form create and lay out its controls before any message is sent.
        /// </summary>
        private static Form Show(Control control)
        {
            Form form = new Form();
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// form.Controls[0] is the view's part control; Single fails the test unless it holds
        /// exactly one graph control.
        /// </summary>
        private static GraphControl Graph(Form form) { return form.Controls[0].Controls.OfType<GraphControl>().Single(); }

        private static Label Info(Form form) { return form.Controls[0].Controls.OfType<Label>().Single(); }

        /// <summary>
        /// Returns once done is true or when the time is up (ten seconds by default) without
        /// failing, so a timeout shows up in the asserts that follow. The 10 ms sleep keeps the
        /// loop from spinning.
        /// </summary>
        private static void Pump(Func<bool> done, int milliseconds = 10000)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
