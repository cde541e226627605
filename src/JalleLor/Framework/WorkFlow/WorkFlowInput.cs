using Newtonsoft.Json.Linq;

namespace JalleLor.Framework.WorkFlow
{
    /// <summary>The input of a workflow step: which flow or work, who acts, and with what opinion.</summary>
    public class WorkFlowInput
    {
        /// <summary>流程编号</summary>
        public string Flow_NO { get; set; }

        /// <summary>执行人（用户名）</summary>
        public string Executor { get; set; }

        /// <summary>流程标题</summary>
        public string Flow_Title { get; set; }

        /// <summary>流程条件</summary>
        public string Condition { get; set; }

        /// <summary>工作ID</summary>
        public string Work_ID { get; set; }

        /// <summary>审批意见</summary>
        public string Opinion { get; set; }

        /// <summary>退回到的节点</summary>
        public int? ReturnFK_Node { get; set; }

        /// <summary>表单数据</summary>
        public JObject Data { get; set; }
    }
}
