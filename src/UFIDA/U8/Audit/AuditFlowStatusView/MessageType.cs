namespace UFIDA.U8.Audit.AuditFlowStatusView
{
    /// <summary>
    /// Holds the message identifiers as string constants so they can be compared with portal
    /// message IDs. QueryAuditHistory is an empty string, so it cannot be told apart from any other
    /// message whose ID is empty.
    /// </summary>
    class MessageType
    {
        /// <summary>
        /// 可审核单据选择变动。
        /// </summary>
        public const string BizObjectSelectionChanged = "BizObjectSelectionChanged";

        /// <summary>
        /// 在U810.1中没有提交状态，不被调用
        /// </summary>
        public const string BizObjectSubmmited = "BizObjectSubmmited";

        ///<summary>
        ///审批通过单据操作。
        ///</summary>
        public const string BizObjectAgreed = "BizObjectAgreed";

        /// <summary>
        /// 审批不同意单据操作。
        /// </summary>
        public const string BizObjectDisagreed = "BizObjectDisagreed";
        
        /// <summary>
        /// 审批转办单据操作。
        /// </summary>
        public const string BizObjectDispatched = "BizObjectDispatched";
        
        /// <summary>
        /// / 审批驳回单据操作。
        /// </summary>
        public const string BizObjectRejected = "BizObjectRejected";
        
        /// <summary>
        /// 审批弃审单据操作。
        /// </summary>
        public const string BizObjectRevoucated = "BizObjectRevoucated";
        
        /// <summary>
        /// 审批退回单据操作。
        /// </summary>
        public const string BizObjectReturned = "BizObjectReturned";
        
        /// <summary>
        /// 审批弃权单据操作。
        /// </summary>
        public const string BizObjectAbandoned = "BizObjectAbandoned";

        /// <summary>
        /// 查看审批历史
        /// </summary>
        public const string QueryAuditHistory = "";

    }
}
