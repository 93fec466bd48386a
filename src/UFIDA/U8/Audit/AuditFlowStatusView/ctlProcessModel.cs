/*
 * Shows the process model of the workflow instance behind a document, with a label for its start
 * time, starter and state flag. The instance ID comes either from a to-do task, read once when the
 * control loads, or from the portal message stored in _tempMessage. That message is acted on when
 * the control's window receives UF_AUDITSTATUSMESSAGE, so the XML is parsed and the database is
 * queried on the control's own thread. Once a task is set, messages are ignored.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Workflow.GraphLib.UI;
using UFIDA.U8.WorkFlow.WorkList.Common;
using UFIDA.U8.Audit.BusinessService;

namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// 审批流程图控件：显示单据所在流程实例的流程模型，以及开始时间、提交人和状态
    /// </summary>
    public class ctlProcessModel : UserControl
    {
        /// <summary>
        /// 视图收到的最近一条门户消息，收到 UF_AUDITSTATUSMESSAGE 时在界面线程读取
        /// </summary>
        public IMessage _tempMessage;
        /// <summary>
        /// While this is true, ShowInstance returns at once and touches no database.
        /// </summary>
        private bool _isDesignTime;
        /// <summary>
        /// 从待办打开时的任务：显示该任务的流程实例，不再响应单据消息
        /// </summary>
        private TaskItem _task;
        private readonly Label _lblInfo = new Label();
        private readonly GraphControl _graph = new GraphControl();

        public ctlProcessModel()
        {
            _lblInfo.Dock = DockStyle.Top;
            _lblInfo.Height = 40;
            _graph.Dock = DockStyle.Fill;
            // Docking lays out controls from the last added backwards, so the label takes its 40
            // pixels at the top first and the graph fills the rest.
            Controls.Add(_graph);
            Controls.Add(_lblInfo);
        }

        public bool IsDesignTime { get { return _isDesignTime; } set { _isDesignTime = value; } }

        public TaskItem Task { get { return _task; } set { _task = value; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_task != null)
            {
                // A task set after the control has loaded is not shown; it only stops later
                // messages from being handled.
                ShowInstance(_task.PIID);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinAPIUtil.UF_AUDITSTATUSMESSAGE)
            {
                // The field is read once, so the value that was null-checked is the same one
                // parsed, even if a new message is stored meanwhile.
                IMessage message = _tempMessage;
                if (_task == null && message != null)
                {
                    ShowInstance(GetPIID(message));
                }
                // The custom message is consumed here and never reaches base.WndProc.
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// 门户消息的 XML 中以 PIID 元素或属性带出单据的流程实例ID
        /// </summary>
        private static string GetPIID(IMessage message)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(message.ToXml());
                // Takes the first PIID element or attribute in document order: "<Message><PIID> 7
                // </PIID></Message>" gives "7". None found gives "", which is shown as "no audit
                // flow".
                XmlNode node = doc.SelectSingleNode("//PIID | //@PIID");
                return node == null ? "" : node.InnerText.Trim();
            }
            catch (XmlException e)
            {
                // Only malformed XML is caught here; it also gives "".
                LogHelper.LogError(e);
                return "";
            }
        }

        private void ShowInstance(string piid)
        {
            if (_isDesignTime)
            {
                return;
            }
            if (piid == "")
            {
                ShowNoModel("This document has no audit flow.");
                return;
            }
            try
            {
                SqlDB._ConnectString = LoginInfo.getWFOleConString();
                string wfConString = LoginInfo.getWFConString();
                string pdid = new FlowInstance().GetPDIDFromPIID(piid);
                if (pdid == "")
                {
                    ShowNoModel("No workflow instance " + piid + ".");
                    return;
                }
                // The model is opened for the design version mapped from the instance's own
                // version, so a running instance shows the design it started under, not a later
                // one.
                int version = FlowInstance.GetVersionFromPIID(wfConString, piid);
                int designVersion = FlowInstance.GetDesignVersionFromVersion(wfConString, pdid, version.ToString());
                _graph.OpenFile(new ModelWriter().GetInstModelFile(pdid, designVersion.ToString()));

                string startTime = "";
                string startPerformer = "";
                int flag = 0;
                FlowInstance.ReadInstanceInfo(wfConString, piid, ref startTime, ref startPerformer, ref flag);
                // The state flag is shown as its raw number.
                _lblInfo.Text = "Started " + startTime + " by " + startPerformer + "\r\nState: " + flag;
            }
            catch (Exception e)
            {
                // Any failure in the lookups is logged, and its message replaces the model in the
                // label.
                LogHelper.LogError(e);
                ShowNoModel(e.Message);
            }
        }

        private void ShowNoModel(string reason)
        {
            _lblInfo.Text = reason;
            // Clears the graph so that the model of an earlier document does not stay on screen.
            _graph.Text = "";
        }
    }
}
