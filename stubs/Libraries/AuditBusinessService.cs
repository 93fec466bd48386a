// Stand-in for the audit business service library: the shared login, document selections and
// their messages, logging, and the window message the view posts to its control.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Audit.BusinessInfo;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Portal.Common.Core;

namespace UFIDA.U8.Audit.BusinessService
{
    public class CommonUtils
    {
        public static _clsLogin Login { get; private set; }

        public static void SetLogin(_clsLogin login) { Login = login; }

        public ISelection CreateVoucherSelection(AuditItemInfo auditItemInfo, bool executeResult)
        {
            return new VoucherSelection { Item = auditItemInfo, ExecuteResult = executeResult };
        }

        public IMessage CreateVoucherSelectionChangedMessage(ISelection selection)
        {
            VoucherSelection voucher = (VoucherSelection)selection;
            return new PortalMessage("BizObjectSelectionChanged", "<Message><PIID>" + SecurityElement.Escape(voucher.Item.PIID)
                + "</PIID><ExecuteResult>" + voucher.ExecuteResult + "</ExecuteResult></Message>");
        }
    }

    /// <summary>A selected document under audit and the outcome of the last action on it.</summary>
    public class VoucherSelection : ISelection
    {
        public AuditItemInfo Item;
        public bool ExecuteResult;
    }

    public static class LogHelper
    {
        public static void LogInfo(string message) { Trace.WriteLine(message, "Info"); }

        public static void LogError(Exception e) { Trace.WriteLine(e.ToString(), "Error"); }
    }

    public static class WinAPIUtil
    {
        /// <summary>The window message that tells the flow status control a portal message waits for it.</summary>
        public const int UF_AUDITSTATUSMESSAGE = 0x0400 + 0x0A01;

        private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Queues the message for the control behind the handle and returns at once; the control's
        /// WndProc gets it on its own UI thread. Mono has no user32, so this goes through the control.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null) return false;
            object[] args = { Message.Create(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam) };
            control.BeginInvoke((MethodInvoker)delegate { WndProc.Invoke(control, args); });
            return true;
        }
    }
}
