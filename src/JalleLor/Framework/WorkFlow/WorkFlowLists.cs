namespace JalleLor.Framework.WorkFlow
{
    /// <summary>A flow that a user may start.</summary>
    public class WorkFlowList
    {
        public string Flow_NO { get; set; }

        public string FlowName { get; set; }
    }

    /// <summary>A work in one of a user's lists.</summary>
    public class WorkFlowDoTask
    {
        public long WorkID { get; set; }

        public string Flow_NO { get; set; }

        public string FlowName { get; set; }

        public string Title { get; set; }

        public string Starter { get; set; }

        public DateTime StartTime { get; set; }

        public int FK_Node { get; set; }

        public string NodeName { get; set; }

        /// <summary>Running, Returned, Revoked, Finished or Cancelled</summary>
        public string State { get; set; }

        public bool IsRead { get; set; }
    }

    /// <summary>All the lists of a user's affairs.</summary>
    public class WorkFlowDoList
    {
        public List<WorkFlowDoTask> Task { get; set; }

        public List<WorkFlowDoTask> Transit { get; set; }

        public List<WorkFlowDoTask> Finish { get; set; }

        public List<WorkFlowDoTask> Approval { get; set; }

        public List<WorkFlowDoTask> Cc { get; set; }
    }

    /// <summary>One step in the track of a work.</summary>
    public class WorkFlowTrack
    {
        public int FK_Node { get; set; }

        public string NodeName { get; set; }

        public string Executor { get; set; }

        public string Action { get; set; }

        public string Opinion { get; set; }

        public DateTime Time { get; set; }
    }

    /// <summary>A button that a user may press on a work.</summary>
    public class WorkFlowToolBar
    {
        public string No { get; set; }

        public string Name { get; set; }
    }
}
