using System;
using System.Configuration;
using System.Windows.Forms;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Audit.AuditFlowStatusView;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Portal.Framework.MainFrames;
using UFIDA.U8.WorkFlow.WorkList.Common;

namespace PortalHost
{
    /// <summary>
    /// Does the portal's part for the flow status view: signs in from the settings, gives the view
    /// a site, puts its control in a window and sends it the current document, or opens the view
    /// from a to-do task.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            bool fromTask = args.Length == 2 && args[0] == "--task";
            if (args.Length != 1 && !fromTask)
            {
                Console.Error.WriteLine("usage: PortalHost.exe PIID | PortalHost.exe --task PIID");
                return 2;
            }
            string piid = args[args.Length - 1];

            clsLogin login = new clsLogin { dataSource = ConfigurationManager.AppSettings["DataSource"] };
            login.UserData.AccID = ConfigurationManager.AppSettings["AccID"];
            login.UserData.iYear = ConfigurationManager.AppSettings["Year"];
            login.UserData.UserId = ConfigurationManager.AppSettings["UserId"];
            login.UserData.AppServer = ConfigurationManager.AppSettings["AppServer"];
            login.UserData.ConnString = ConfigurationManager.AppSettings["ConnString"];
            login.UserData.SecondConnString["DAC"] = login.UserData.ConnString;

            FlowStatusView view = fromTask ? new FlowStatusView(login, new TaskItem { PIID = piid }) : new FlowStatusView();
            view.site = new Site(login);
            Control control = view.CreatePartControl();
            control.Dock = DockStyle.Fill;
            Form form = new Form { Text = view.Text, Width = 800, Height = 500 };
            form.Controls.Add(control);
            if (!fromTask)
            {
                form.Shown += delegate { MessageExchanger.PublishMessage(new PortalMessage("CurrentDocChanged", "<Message><PIID>" + piid + "</PIID></Message>")); };
            }
            Application.Run(form);
            return 0;
        }
    }
}
