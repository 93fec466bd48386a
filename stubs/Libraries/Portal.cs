// Stand-in for the portal, the host program that loads view parts such as FlowStatusView.
// Only what the view calls: the view base class with its site and signed-in login, messages,
// the message exchanger and the event broker. The real portal can't be had here.
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaRo.U8.Framework.Login.UI;
using UFIDA.U8.Portal.Common.Communication;
using UFIDA.U8.Portal.Framework;
using UFIDA.U8.Portal.Framework.MainFrames;

namespace UFIDA.U8.Portal.Framework
{
    /// <summary>A part of the portal's window; the portal gives it a site and passes it the messages it subscribes to.</summary>
    public abstract class ViewPart
    {
        public string Text;
        public Site site;
        public bool AtDesigntime;
        public string Scenario;
        public readonly List<string> SubscribingList = new List<string>();

        protected ViewPart() : this(null) { }
        protected ViewPart(string id) { Scenario = id; MessageExchanger.Register(this); }

        public virtual Control CreatePartControl() { return null; }
        public virtual bool ReceiveMessage(IMessage message) { return true; }
    }
}

namespace UFIDA.U8.Portal.Framework.MainFrames
{
    /// <summary>Where a view part sits in the portal: its advisor knows the signed-in login.</summary>
    public class Site
    {
        public readonly Advisor Advisor;
        public Site(_clsLogin login) { Advisor = new Advisor { Login = new PortalLogin { LoginObject = login } }; }
    }

    public class Advisor { public PortalLogin Login; }

    public class PortalLogin { public _clsLogin LoginObject; }
}

namespace UFIDA.U8.Portal.Common.Communication
{
    public interface IMessage
    {
        string ID { get; }
        string ToXml();
    }

    /// <summary>A message as the portal sends it: its name and its XML.</summary>
    public class PortalMessage : IMessage
    {
        private readonly string _xml;
        public PortalMessage(string id, string xml) { ID = id; _xml = xml; }
        public string ID { get; private set; }
        public string ToXml() { return _xml; }
    }

    /// <summary>Hands a published message to every view part that subscribes to its ID.</summary>
    public static class MessageExchanger
    {
        private static readonly List<ViewPart> Views = new List<ViewPart>();

        internal static void Register(ViewPart view) { lock (Views) Views.Add(view); }

        public static void PublishMessage(IMessage message)
        {
            ViewPart[] views;
            lock (Views) views = Views.ToArray();
            foreach (ViewPart view in views)
                if (view.SubscribingList.Contains(message.ID)) view.ReceiveMessage(message);
        }
    }
}

namespace UFIDA.U8.Portal.Common.Core
{
    /// <summary>What is selected in a view, as passed between views.</summary>
    public interface ISelection { }
}

namespace UFIDA.U8.Portal.EventBroker
{
    /// <summary>Keeps the controls registered for each scenario.</summary>
    public static class EventInspector
    {
        private static readonly Dictionary<string, List<Control>> Scenarios = new Dictionary<string, List<Control>>();

        public static void RegisterScenario(Control control, string scenario)
        {
            lock (Scenarios)
            {
                List<Control> controls;
                if (!Scenarios.TryGetValue(scenario ?? "", out controls)) Scenarios[scenario ?? ""] = controls = new List<Control>();
                controls.Add(control);
            }
        }
    }
}
