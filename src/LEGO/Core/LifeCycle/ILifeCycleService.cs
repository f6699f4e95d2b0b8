/*
 * Exposes application quit, pause and focus events; pause and focus carry a bool state.
 */
using System;

namespace LEGO.Core.LifeCycle
{
    public interface ILifeCycleService
    {
        event Action ApplicationQuit;

        event Action<bool> ApplicationPause;

        event Action<bool> ApplicationFocus;
    }
}
