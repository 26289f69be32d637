/*
 * Declares a single ProgressChanged event carrying an int progress value.
 */
using System;
using RalreLin.Common.Logic;

namespace RalreLin.Word.Logic
{
    public interface IProgressReporter
    {
        event Action<int> ProgressChanged;
    }
}
