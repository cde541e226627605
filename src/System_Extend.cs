/*
 * Plain property holders with no behaviour. System_Extend holds an ip and port with a title and
 * two flags, TaskParams a task name, group and page number, and TaskHistory a time range and a
 * message.
 */
using System;

public class System_Extend
{
    public System_Extend()
    {
    }
    public System_Extend(string ip, int port, string title, bool status, bool loading)
    {
        this.ip = ip;
        this.port = port;
        this.title = title;
        this.status = status;
        this.loading = loading;
    }
    public string ip { get; set; }
    public int port { get; set; }
    public string title { get; set; }
    public bool status { get; set; }
    public bool loading { get; set; }
}

public class TaskParams
{
    public string taskName { get; set; }
    public string groupName { get; set; }
    public int page { get; set; }
}

public class TaskHistory
{
    /// <summary>
    /// Nullable, so either end of the range may be absent.
    /// </summary>
    public DateTime? beginDate { get; set; }
    public DateTime? endDate { get; set; }
    public string msg { get; set; }
}
