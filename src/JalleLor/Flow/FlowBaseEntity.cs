using JalleLor.Core;

namespace JalleLor.Flow
{
    /// <summary>A business row that runs through a workflow: its work, node and state, who launched it, and the last approval and the finish.</summary>
    public abstract class FlowBaseEntity<TKey> : HT_BASE_ENTITY<TKey>
    {
        public string WF_WORK_ID { get; set; }

        /// <summary>流程编号</summary>
        public string WF_FK_FLOW { get; set; }

        public string WF_TITLE { get; set; }

        public string WF_FLOWNAME { get; set; }

        public string WF_CONDITION { get; set; }

        /// <summary>当前节点名称</summary>
        public string WF_NODENAME { get; set; }

        /// <summary>数据状态：<see cref="FlowStatus"/> 的值</summary>
        public string WF_DATA_STATE { get; set; }

        public int? LAUNCH_USER_ID { get; set; }

        public string LAUNCH_USER { get; set; }

        public DateTime? LAUNCH_TIME { get; set; }

        /// <summary>1 = 通过结束，-1 = 取消</summary>
        public int? WF_FINISH_STATE { get; set; }

        public string WF_FINISH_OPINION { get; set; }

        public DateTime? WF_FINISH_DATE { get; set; }

        public string WF_FINISH_USER { get; set; }

        /// <summary>1 = 通过，-1 = 退回</summary>
        public int? WF_APPROVAL_STATE { get; set; }

        public string WF_APPROVAL_OPINION { get; set; }

        public DateTime? WF_APPROVAL_DATE { get; set; }

        public string WF_APPROVAL_USER { get; set; }
    }

    /// <summary>The input of a workflow row: the flow to launch and what the launch writes.</summary>
    public class FlowBaseInputDto<TKey> : HT_BASE_InputDto<TKey>
    {
        public string WF_WORK_ID { get; set; }

        public string WF_FK_FLOW { get; set; }

        public string WF_TITLE { get; set; }

        public string WF_FLOWNAME { get; set; }

        public string WF_CONDITION { get; set; }

        public string WF_NODENAME { get; set; }

        public string WF_DATA_STATE { get; set; }

        public int? LAUNCH_USER_ID { get; set; }

        public string LAUNCH_USER { get; set; }

        public DateTime? LAUNCH_TIME { get; set; }
    }

    /// <summary>The output of a workflow row, with its flow state.</summary>
    public class FlowBaseOutputDto<TKey> : HT_BASE_OutputDto<TKey>
    {
        public string WF_WORK_ID { get; set; }

        public string WF_FK_FLOW { get; set; }

        public string WF_TITLE { get; set; }

        public string WF_FLOWNAME { get; set; }

        public string WF_CONDITION { get; set; }

        public string WF_NODENAME { get; set; }

        public string WF_DATA_STATE { get; set; }

        public int? LAUNCH_USER_ID { get; set; }

        public string LAUNCH_USER { get; set; }

        public DateTime? LAUNCH_TIME { get; set; }

        public int? WF_FINISH_STATE { get; set; }

        public string WF_FINISH_OPINION { get; set; }

        public DateTime? WF_FINISH_DATE { get; set; }

        public string WF_FINISH_USER { get; set; }

        public int? WF_APPROVAL_STATE { get; set; }

        public string WF_APPROVAL_OPINION { get; set; }

        public DateTime? WF_APPROVAL_DATE { get; set; }

        public string WF_APPROVAL_USER { get; set; }
    }

    /// <summary>One flow step on a row, found by its key or its work.</summary>
    public class FlowInokeInputDto<TKey>
    {
        public TKey Id { get; set; }

        public string WorkID { get; set; }

        public string Opinion { get; set; }

        public string Condition { get; set; }

        public int? ReturnNode { get; set; }

        /// <summary>The name of a <see cref="FlowOperationType"/>: Approval, Return or Cancel.</summary>
        public string Operation { get; set; }
    }

    /// <summary>The state of a workflow row (WF_DATA_STATE).</summary>
    public enum FlowStatus
    {
        /// <summary>已退回</summary>
        Reject = -1,
        /// <summary>待提交</summary>
        WaitCommit = 0,
        /// <summary>审批中</summary>
        Running = 1,
        /// <summary>已通过</summary>
        Approved = 2,
        /// <summary>已取消</summary>
        Cancel = 3
    }

    /// <summary>A step on a workflow row (WF_APPROVAL_STATE).</summary>
    public enum FlowOperationType
    {
        Return = -1,
        Approval = 1,
        Cancel = 2
    }
}
