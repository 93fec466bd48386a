-- 审批流程图读取的工作流表（只含查询用到的列）
create table Table_WorkFlow (
    WK_ID uniqueidentifier not null,
    Status int,
    BinaryData image
);

create table Table_WorkFlowRelease (
    PDID uniqueidentifier not null,
    WK_ID uniqueidentifier not null,
    Version int not null,
    DesignVersion int,
    WorkflowName nvarchar(100),
    cAcc_Id nvarchar(20),
    cYear nvarchar(4),
    BinaryData image
);

create table Table_WorkFlowReleaseHistory (
    PDID uniqueidentifier not null,
    WK_ID uniqueidentifier not null,
    Version int not null,
    DesignVersion int,
    WorkflowName nvarchar(100),
    cAcc_Id nvarchar(20),
    cYear nvarchar(4),
    BinaryData image
);

create table WF_ActiveFlow (
    PIID uniqueidentifier not null,
    PDID uniqueidentifier not null,
    Version int not null,
    StartTime datetime,
    StartPerformer nvarchar(50),
    FlagCode int
);

create table hr_hi_person (
    cpsn_num nvarchar(50) not null,
    cpsn_name nvarchar(50)
);

create table table_task (
    cTK_ID uniqueidentifier not null,
    cUserID nvarchar(50),
    cProcInstID uniqueidentifier,
    cActivityInstID uniqueidentifier,
    cCreateTime datetime,
    cEndTime datetime,
    ActionCode nvarchar(50),
    ExtendField5 nvarchar(50),
    cTK_State tinyint
);

create table WFAudit (
    InstanceId uniqueidentifier,
    ActivatyID uniqueidentifier,
    TaskId uniqueidentifier,
    [action] int,
    FromUserId nvarchar(50),
    FromUserName nvarchar(50),
    OperatorId nvarchar(50),
    OperatorName nvarchar(50),
    Opinion nvarchar(500)
);
