namespace JalleLor.Framework.WorkFlow
{
    /// <summary>Where a work stands after a step: its node now, and who must act on it.</summary>
    public class WorkFlowNode
    {
        /// <summary>工作ID</summary>
        public long WorkID { get; set; }

        /// <summary>当前节点名称</summary>
        public string NodeName { get; set; }

        /// <summary>流程已结束（最后一个节点已通过）</summary>
        public bool IsEndNode { get; set; }

        /// <summary>到达节点</summary>
        public int ToFK_Node { get; set; }

        /// <summary>到达节点名称</summary>
        public string ToNodeName { get; set; }

        /// <summary>到达节点的处理人（用户名，逗号分隔）</summary>
        public string ToAcceptersID { get; set; }
    }
}
