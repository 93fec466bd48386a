/*
 * Hosts the approval flow diagram control (ctlProcessModel) as a portal view part and passes
 * portal messages on to it. The constructor or CreatePartControl runs initialize, which builds the
 * control and subscribes the view to document-changed, document-activated and audit-complete
 * messages. CreatePartControl then hands the control its task and registers it with the event
 * inspector. When a message arrives, ReceiveMessage refreshes the shared login state from the
 * site, stores the message on the control and posts a custom window message to the control's
 * handle, so the control handles it later on its own message loop.
 */
using System;
using System.Windows.Forms;

using UFIDA.U8.Portal.Framework;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Portal.Common.Core;
using UFIDA.U8.Portal.EventBroker;
using UFIDA.U8.Portal.Framework.MainFrames;
using UFIDA.U8.Workflow.GraphLib.UI;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.Login;
using UFIDA.U8.WorkFlow.WorkList.Common;
using UFIDA.U8.WorkFlow.ProcessResourceManager;
using UFIDA.U8.Audit.BusinessInfo;
using UFIDA.U8.Audit.BusinessService;
using System.Diagnostics;


namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// Summary description for FlowStatusView.
    /// </summary>
    public class FlowStatusView : ViewPart
    {
        private const string ViewID = "UFIDA.U8.Audit.AuditFlowStatusView";
        
        private _clsLogin _login;
        private TaskItem _task;//如果是从代办跳出来的，那么必须要传一条任务窗口进来。并屏蔽掉常规的流程图的处理。
        private ctlProcessModel _control;

        private void Init()
        {
            this.Text = ProcessResourceManager.GetString("UFIDA.U8.WorkFlow.Audit.FlowStatusView");
        }
        //审批流程图进行查看的时候没有从某个任务点进来，而直接从单据上的审批状态进入的。此时只能获得安业务对象ID姓名
        private string WFConnectstring = "";
        public FlowStatusView() { Init(); }
        public FlowStatusView(string id) : base(id) { Init(); }
        /// <summary>
        /// Used when the view is opened from a task. The login and task are stored, a control is
        /// built, the login is pushed into the static LoginInfo, and WFConnectstring is taken from
        /// the login's OLE DB connection string with its PROVIDER entry removed.
        /// </summary>
        public FlowStatusView(_clsLogin login, TaskItem task)
        {
            _login = login;
            _task = task;
            initialize();
            Init(); 
            LoginInfo.setLoginInfo(login);//初始化从任务列表里面传递进来的的登陆信息


            WFConnectstring = GetSQLConnctionStr(login.GetLoginInfo().ConnString);
        }

        public _clsLogin Login { get { return this._login; } set { this._login = value; } }
        public TaskItem Task { get { return this._task; } set { this._task = value; } }
        /// <summary>
        /// 创建视图部件控件
        /// </summary>
        /// <returns></returns>
        public override Control CreatePartControl()
        {
            // initialize runs again here and creates a new ctlProcessModel, so the control
            // returned is never the one built by a constructor. _task, set by the constructor or
            // the Task property, is handed to this new control.
            Init();
            initialize();
            _control.Task = _task;
            CommonUtils.SetLogin(site.Advisor.Login.LoginObject);


            EventInspector.RegisterScenario(_control, Scenario);

            return _control;
        }
        /// <summary>
        /// 创建一个单据实例选择对象并返回
        /// </summary>
        /// <param name="auditItemInfo"></param>
        /// <param name="executeResult"></param>
        /// <returns></returns>
        ISelection CreateSelection(AuditItemInfo auditItemInfo, bool executeResult)
        {
            CommonUtils _comUtils = new CommonUtils();//用于处理语言
            return _comUtils.CreateVoucherSelection(auditItemInfo, executeResult);
        }
        /// <summary>
        /// 检索关键字PROVIDER，从PROVIDER的位置把OLEDB的连接串分割成SQL Server的连接串并返回 
        /// </summary>
        /// <param name="OleDBConnectionString">OLEDB连接串</param>
        /// <returns></returns>
        private static string GetSQLConnctionStr(string OleDBConnectionString)
        {
            // The search is case-sensitive, so only an uppercase PROVIDER key is found; a string
            // without it is returned unchanged.
            int firstindex = OleDBConnectionString.IndexOf("PROVIDER");
            if (firstindex < 0)
            {
                return OleDBConnectionString;
            }
            int lastindex = OleDBConnectionString.IndexOf(";", firstindex + 1);
            if (lastindex < 0)
            {
                // With no ';' after PROVIDER, the provider entry runs to the end and is cut off.
                return OleDBConnectionString.Substring(0, firstindex);
            }
            // Removes the PROVIDER entry together with its ';'. For example, "PROVIDER=P;Data
            // Source=S" gives firstindex 0 and lastindex 10, cuts the 11 characters "PROVIDER=P;"
            // and returns "Data Source=S". Replace removes every occurrence of that exact text,
            // not only the first.
            return OleDBConnectionString.Replace(OleDBConnectionString.Substring(firstindex, lastindex - firstindex + 1), "");
        }
        /// <summary>
        /// 点击进行登录时进行初始化
        /// </summary>
        private void initialize()
        {
            // Each call builds a new control and appends the same three message IDs to
            // SubscribingList again.
            _control = new ctlProcessModel();
            _control.IsDesignTime = AtDesigntime;
            //当前的单据改变的时候发送的通知
            SubscribingList.Add("CurrentDocChanged");
            //单据激活的时候发送的通知
            SubscribingList.Add("DocActivated");
            //处理单据审核完成消息
            SubscribingList.Add("DocAuditComplete");

        }
        /// <summary>
        /// 处理需要响应的消息
        /// </summary>
        /// <param name="message">需要响应的消息</param>
        /// <returns></returns>
        public override bool ReceiveMessage(IMessage message)
        {
            // Any exception is swallowed, and every path returns true.
            try
            {
                int iCount = 0;
                // A message can arrive before the control has a window, so this waits through at
                // most three one-second sleeps, blocking the calling thread.
                while (_control.Created == false && iCount < 3)
                {
                    iCount += 1;
                    System.Threading.Thread.Sleep(1000);
                }

                // If the control still has no window, the message is only traced and dropped;
                // returning true lets the sender carry on.
                if (_control.Created == false)
                {
                    Trace.WriteLine("AuditFlowStatusView_control.Created=false ");
                    Trace.WriteLine("message.ID=" + message.ID);
                    Trace.WriteLine("message.Xml=" + message.ToXml());
                    return true ;//没有创建成功直接跳过，不影响其他模块
                }

                Login = site.Advisor.Login.LoginObject;
                CommonUtils.SetLogin(Login);
                LoginInfo.setLoginInfo(Login);
                // The posted window message carries no payload (both parameters are 0), so
                // _tempMessage is the only place where the message itself is left for the control.
                _control._tempMessage = message;
                LogHelper.LogInfo("审批进程图接收到门户消息,向控件发送.");
                WinAPIUtil.PostMessage(_control.Handle, WinAPIUtil.UF_AUDITSTATUSMESSAGE, 0, 0);
                return true;

            }
            catch
            {
            }

            return true;
        }
        void SendMessage(ISelection selection)
        {
            MessageExchanger.PublishMessage(new CommonUtils().CreateVoucherSelectionChangedMessage(selection));
        }
    }
}
