/*
 * Contract for components that carry a settable string identifier and an attached DataItem.
 */
using DravaRen.Data;
using System;

namespace TalmeRix.AXIUI.AXIUIComponents
{
    public interface IAXIUIComponent
    {
        public string Guid { get; set; }
        public DataItem Data { get; set; }
    }
}
