using System;

namespace Interfaces
{
    /// <summary>
    /// The plug-in host interface. The editor window implements it and hands itself to plug-ins;
    /// no member is required of it.
    /// </summary>
    public interface IHost
    {
    }
}
