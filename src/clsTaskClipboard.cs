using System;
using System.Collections.Generic;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Keeps the task lines copied from the edit windows, so a task can be built from them.
    /// </summary>
    public class clsTaskClipboard
    {
        public List<string> TaskLines = new List<string>();

        public void CopyData(string sData)
        {
            TaskLines.Add(sData);
            new helpers().SetClipboardText(sData);
        }
    }
}
