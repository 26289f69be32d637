/*
 * Exposes a NetOffice Word Application with Window, Document and Selection objects and a float
 * Version, and SetApplication assigns the Application.
 */
using System;
using NetOffice.WordApi;

namespace RalreLin.Word
{
    public interface IApplication
    {
        Application Word { get; }
        Window Window { get; }
        Document Document { get; }
        Selection Selection { get; }
        float Version { get; }
        void SetApplication(Application application);
    }
}
