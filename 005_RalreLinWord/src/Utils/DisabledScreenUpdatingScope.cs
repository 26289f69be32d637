/*
 * Switches Word screen updating off while the scope lives and turns it back on when the scope is
 * disposed.
 */
using System;

namespace RalreLin.Word.Utils
{
    internal class DisabledScreenUpdatingScope : IDisposable
    {
        private readonly IApplication _application;

        public DisabledScreenUpdatingScope(IApplication application)
        {
            // If updating is already off, _application stays null, so Dispose leaves it off.
            if (!application.Word.ScreenUpdating)
                return;

            _application = application;
            application.Word.ScreenUpdating = false;
        }

        public void Dispose()
        {
            if(_application != null)
                _application.Word.ScreenUpdating = true;
        }
    }
}
