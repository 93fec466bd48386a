// Stand-in for the worklist and audit business-info libraries: the to-do task and the audit item
// as plain classes.
namespace UFIDA.U8.WorkFlow.WorkList.Common
{
    /// <summary>A to-do task: the process instance it belongs to.</summary>
    public class TaskItem
    {
        public string PIID;
    }
}

namespace UFIDA.U8.Audit.BusinessInfo
{
    /// <summary>A document under audit.</summary>
    public class AuditItemInfo
    {
        public string PIID;
    }
}
