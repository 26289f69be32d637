/*
 * Records the Word selection's range when created and, on disposal, moves the selection back to
 * that start and end, then disposes both objects.
 */
using NetOffice.WordApi;
using System;

namespace RalreLin.Word.Utils
{
    public class RestoreSelectionScope : IDisposable
    {
        private readonly Selection _selection;
        private readonly Range _range;

        public RestoreSelectionScope(IApplication application)
        {
            _selection = application.Selection;
            _range = _selection.Range;
        }

        public void Dispose()
        {
            _selection.SetRange(_range.Start, _range.End);
            _range.Dispose();
            _selection.Dispose();
        }
    }
}
