using System.Collections.Generic;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi.Tools;

namespace RalreLin.UI.TaskPanes
{
    /// <summary>
    /// The add-in as the task panes see it: the panes Word holds for it and the factory that makes
    /// new ones.
    /// </summary>
    public interface IAddin
    {
        CustomTaskPaneCollection AddinTaskPanes { get; }

        ICTPFactory AddinCtpFactory { get; }

        List<ITaskPane> AddinTaskPaneInstances { get; }
    }
}
