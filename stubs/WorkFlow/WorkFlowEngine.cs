// Stand-in for the workflow engine (an outside engine that cannot be had here). The flows come
// from the settings (WorkFlow:Flows: number, name and nodes, each node with the user names that
// act on it and those it is copied to; the first node is the starter's). The works live in memory:
// launch, approval, return, cancel and revoke move each work from node to node between users, and
// the lists and tracks are read from them.
using JalleLor.Framework.WorkFlow;
using OSharp.AspNetCore.UI;
using OSharp.Core.Packs;
using OSharp.Data;

namespace JalleLor.Stubs.WorkFlow
{
    public class FlowDefinition
    {
        public string No { get; set; }

        public string Name { get; set; }

        public List<NodeDefinition> Nodes { get; set; } = new List<NodeDefinition>();
    }

    public class NodeDefinition
    {
        public string Name { get; set; }

        /// <summary>The user names that act on the node, comma-separated; on the first node, who may start (empty: anyone).</summary>
        public string Accepters { get; set; }

        /// <summary>The user names a work is copied to when it reaches the node.</summary>
        public string Cc { get; set; }
    }

    public class WorkFlowEngine : IWorkFlowService
    {
        private const string Running = "Running", Returned = "Returned", Revoked = "Revoked", Finished = "Finished", Cancelled = "Cancelled";

        private class Work
        {
            public long Id;
            public FlowDefinition Flow;
            public string Title, Starter, Condition, State, LastSender;
            public DateTime StartTime;
            public int Node, LastFrom;
            public List<WorkFlowTrack> Tracks = new List<WorkFlowTrack>();
            public HashSet<string> Read = new HashSet<string>(), Cc = new HashSet<string>();
            public bool Ended => State == Finished || State == Cancelled;
        }

        private readonly IConfiguration _configuration;
        private readonly Dictionary<long, Work> _works = new Dictionary<long, Work>();
        private long _lastId;

        public WorkFlowEngine(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        private List<FlowDefinition> Flows => _configuration.GetSection("WorkFlow:Flows").Get<List<FlowDefinition>>() ?? new List<FlowDefinition>();

        private static string[] Names(string list) => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        private static int NodeId(Work work, int index) => (int.TryParse(work.Flow.No, out int no) ? no : 1) * 100 + index + 1;

        private static string[] Accepters(Work work) => work.Node == 0 ? new[] { work.Starter } : Names(work.Flow.Nodes[work.Node].Accepters);

        private static bool TookPart(Work work, string user) => work.Starter == user || work.Tracks.Any(t => t.Executor == user);

        private static AjaxResult<T> Fail<T>(string content) => new AjaxResult<T>(content, AjaxResultType.Error);

        private static WorkFlowNode NodeOf(Work work) => new WorkFlowNode
        {
            WorkID = work.Id,
            NodeName = work.Flow.Nodes[work.Node].Name,
            IsEndNode = work.State == Finished,
            ToFK_Node = NodeId(work, work.Node),
            ToNodeName = work.Flow.Nodes[work.Node].Name,
            ToAcceptersID = work.Ended ? "" : string.Join(",", Accepters(work))
        };

        private WorkFlowDoTask TaskOf(Work work, string user) => new WorkFlowDoTask
        {
            WorkID = work.Id, Flow_NO = work.Flow.No, FlowName = work.Flow.Name, Title = work.Title, Starter = work.Starter,
            StartTime = work.StartTime, FK_Node = NodeId(work, work.Node), NodeName = work.Flow.Nodes[work.Node].Name,
            State = work.State, IsRead = work.Read.Contains(user)
        };

        private void Track(Work work, string user, string action, string opinion) => work.Tracks.Add(new WorkFlowTrack
        {
            FK_Node = NodeId(work, work.Node), NodeName = work.Flow.Nodes[work.Node].Name, Executor = user, Action = action, Opinion = opinion, Time = DateTime.Now
        });

        /// <summary>Moves a work from its node to the next, or finishes it after the last node.</summary>
        private void Send(Work work, string user)
        {
            work.LastSender = user;
            work.LastFrom = work.Node;
            work.Read.Clear();
            if (work.Node == work.Flow.Nodes.Count - 1)
            {
                work.State = Finished;
                return;
            }
            work.Node++;
            work.State = Running;
            work.Cc.UnionWith(Names(work.Flow.Nodes[work.Node].Cc));
        }

        /// <summary>Runs a step on a work that is still open; <paramref name="step"/> gives null when it is done.</summary>
        private AjaxResult<WorkFlowNode> OnOpenWork(WorkFlowInput input, Func<Work, string> step, string done)
        {
            lock (_works)
            {
                Work work = Find(input.Work_ID);
                if (work == null)
                {
                    return Fail<WorkFlowNode>($"工作“{input.Work_ID}”不存在");
                }
                if (work.Ended)
                {
                    return Fail<WorkFlowNode>($"工作“{work.Id}”已结束");
                }
                string error = step(work);
                return error != null ? Fail<WorkFlowNode>(error) : new AjaxResult<WorkFlowNode>(done, NodeOf(work));
            }
        }

        private Work Find(string workId) => long.TryParse(workId, out long id) && _works.TryGetValue(id, out Work work) ? work : null;

        private string NotAccepter(Work work, string user)
            => Accepters(work).Contains(user) ? null : $"“{user}”不是节点“{work.Flow.Nodes[work.Node].Name}”的处理人";

        public AjaxResult<WorkFlowNode> Launch(WorkFlowInput input)
        {
            FlowDefinition flow = Flows.FirstOrDefault(f => f.No == input.Flow_NO);
            if (flow == null || flow.Nodes.Count == 0)
            {
                return Fail<WorkFlowNode>($"流程“{input.Flow_NO}”不存在");
            }
            string[] starters = Names(flow.Nodes[0].Accepters);
            if (starters.Length > 0 && !starters.Contains(input.Executor))
            {
                return Fail<WorkFlowNode>($"“{input.Executor}”无权发起流程“{flow.Name}”");
            }
            lock (_works)
            {
                var work = new Work
                {
                    Id = ++_lastId, Flow = flow, Starter = input.Executor, Condition = input.Condition, StartTime = DateTime.Now,
                    Title = input.Flow_Title ?? $"{input.Executor}发起的{flow.Name}"
                };
                _works.Add(work.Id, work);
                Track(work, input.Executor, "发起", input.Opinion);
                Send(work, input.Executor);
                return new AjaxResult<WorkFlowNode>("发起成功", NodeOf(work));
            }
        }

        public AjaxResult<WorkFlowNode> Approval(WorkFlowInput input) => OnOpenWork(input, work =>
        {
            string error = NotAccepter(work, input.Executor);
            if (error == null)
            {
                Track(work, input.Executor, work.Node == 0 ? "重新发起" : "通过", input.Opinion);
                work.Condition = input.Condition ?? work.Condition;
                Send(work, input.Executor);
            }
            return error;
        }, "发送成功");

        public AjaxResult<WorkFlowNode> Return(WorkFlowInput input) => OnOpenWork(input, work =>
        {
            int target = input.ReturnFK_Node == null ? work.Node - 1 : input.ReturnFK_Node.Value - NodeId(work, 0);
            string error = NotAccepter(work, input.Executor)
                ?? (target < 0 || target >= work.Node ? "只能退回到已经过的节点" : null);
            if (error == null)
            {
                Track(work, input.Executor, "退回", input.Opinion);
                work.LastSender = input.Executor;
                work.LastFrom = work.Node;
                work.Read.Clear();
                work.Node = target;
                work.State = target == 0 ? Returned : Running;
            }
            return error;
        }, "退回成功");

        public AjaxResult<WorkFlowNode> Cancel(WorkFlowInput input) => OnOpenWork(input, work =>
        {
            if (work.Starter != input.Executor)
            {
                return "只有发起人可以取消工作";
            }
            Track(work, input.Executor, "取消", input.Opinion);
            work.State = Cancelled;
            return null;
        }, "取消成功");

        /// <summary>The starter takes the work back to the first node; another user undoes the last send he made.</summary>
        public AjaxResult<WorkFlowNode> Revoke(WorkFlowInput input) => OnOpenWork(input, work =>
        {
            if (work.Starter == input.Executor && work.Node != 0)
            {
                Track(work, input.Executor, "撤销", input.Opinion);
                work.Node = 0;
                work.State = Revoked;
            }
            else if (work.LastSender == input.Executor && work.Node != work.LastFrom)
            {
                Track(work, input.Executor, "撤销", input.Opinion);
                work.Node = work.LastFrom;
                work.State = work.Node == 0 ? Revoked : Running;
            }
            else
            {
                return $"“{input.Executor}”没有可撤销的发送";
            }
            work.LastSender = null;
            work.Read.Clear();
            return null;
        }, "撤销成功");

        public AjaxResult<List<string>> Delete(string userName, List<string> workIds)
        {
            lock (_works)
            {
                var messages = new List<string>();
                foreach (string workId in workIds)
                {
                    Work work = Find(workId);
                    messages.Add(work == null ? $"工作“{workId}”不存在"
                        : work.Starter != userName ? $"“{userName}”不是工作“{workId}”的发起人，不能删除"
                        : _works.Remove(work.Id) ? "删除成功" : "");
                }
                return new AjaxResult<List<string>>("操作完成", messages);
            }
        }

        public AjaxResult<List<WorkFlowList>> GetWorkFlowList(WorkFlowInput input)
            => AjaxResult<List<WorkFlowList>>.Success(Flows
                .Where(f => f.Nodes.Count > 0 && (Names(f.Nodes[0].Accepters).Length == 0 || Names(f.Nodes[0].Accepters).Contains(input.Executor)))
                .Select(f => new WorkFlowList { Flow_NO = f.No, FlowName = f.Name }).ToList());

        private List<WorkFlowDoTask> List(string user, Func<Work, bool> predicate)
        {
            lock (_works)
            {
                return _works.Values.Where(predicate).OrderByDescending(w => w.Id).Select(w => TaskOf(w, user)).ToList();
            }
        }

        private bool IsTask(Work work, string user) => !work.Ended && Accepters(work).Contains(user);

        public AjaxResult<List<WorkFlowDoTask>> DoTask(WorkFlowInput input)
            => AjaxResult<List<WorkFlowDoTask>>.Success(List(input.Executor, w => IsTask(w, input.Executor)));

        public AjaxResult<List<WorkFlowDoTask>> DoTransit(WorkFlowInput input)
            => AjaxResult<List<WorkFlowDoTask>>.Success(List(input.Executor, w => !w.Ended && TookPart(w, input.Executor) && !IsTask(w, input.Executor)));

        public AjaxResult<List<WorkFlowDoTask>> DoFinish(WorkFlowInput input)
            => AjaxResult<List<WorkFlowDoTask>>.Success(List(input.Executor, w => w.Ended && TookPart(w, input.Executor)));

        public AjaxResult<List<WorkFlowDoTask>> DoApproval(WorkFlowInput input)
            => AjaxResult<List<WorkFlowDoTask>>.Success(List(input.Executor, w => w.Tracks.Any(t => t.Executor == input.Executor && (t.Action == "通过" || t.Action == "退回"))));

        public AjaxResult<List<WorkFlowDoTask>> CcTask(WorkFlowInput input)
            => AjaxResult<List<WorkFlowDoTask>>.Success(List(input.Executor, w => w.Cc.Contains(input.Executor)));

        public AjaxResult<WorkFlowDoList> DoList(WorkFlowInput input) => AjaxResult<WorkFlowDoList>.Success(new WorkFlowDoList
        {
            Task = DoTask(input).Data, Transit = DoTransit(input).Data, Finish = DoFinish(input).Data,
            Approval = DoApproval(input).Data, Cc = CcTask(input).Data
        });

        /// <summary>Runs <paramref name="read"/> on a work that the user took part in, acts on or is copied to.</summary>
        private AjaxResult<T> OnVisibleWork<T>(WorkFlowInput input, Func<Work, T> read, string done = "操作成功")
        {
            lock (_works)
            {
                Work work = Find(input.Work_ID);
                if (work == null)
                {
                    return Fail<T>($"工作“{input.Work_ID}”不存在");
                }
                if (!TookPart(work, input.Executor) && !IsTask(work, input.Executor) && !work.Cc.Contains(input.Executor))
                {
                    return Fail<T>($"“{input.Executor}”无权查看工作“{work.Id}”");
                }
                return new AjaxResult<T>(done, read(work));
            }
        }

        public AjaxResult<List<WorkFlowTrack>> GetWorkTrack(WorkFlowInput input) => OnVisibleWork(input, work => work.Tracks.ToList());

        public AjaxResult<List<WorkFlowToolBar>> GetButtons(WorkFlowInput input) => OnVisibleWork(input, work =>
        {
            var buttons = new List<WorkFlowToolBar>();
            void Add(string no, string name) => buttons.Add(new WorkFlowToolBar { No = no, Name = name });
            if (IsTask(work, input.Executor))
            {
                Add("Approval", work.Node == 0 ? "发送" : "通过");
                if (work.Node != 0)
                {
                    Add("Return", "退回");
                }
            }
            if (!work.Ended && work.Starter == input.Executor)
            {
                Add("Cancel", "取消");
                if (work.Node != 0)
                {
                    Add("Revoke", "撤销");
                }
            }
            Add("Track", "轨迹");
            return buttons;
        });

        public AjaxResult SetWorkRead(WorkFlowInput input) => OnVisibleWork<object>(input, work => work.Read.Add(input.Executor), "设置成功");

        public AjaxResult SetWorkUnRead(WorkFlowInput input) => OnVisibleWork<object>(input, work => work.Read.Remove(input.Executor), "设置成功");
    }

    public class WorkFlowEnginePack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;

        public override IServiceCollection AddServices(IServiceCollection services) => services.AddSingleton<IWorkFlowService, WorkFlowEngine>();
    }
}
