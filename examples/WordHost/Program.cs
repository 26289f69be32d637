using System;
using System.Linq;
using NetOffice.OfficeApi;
using NetOffice.Tools;

namespace WordHost
{
    /// <summary>
    /// Plays Word's part with the stand-in Word: loads the add-in at start-up, asks for its ribbon,
    /// opens the document (or creates a new one), calls the ribbon callbacks named on the command
    /// line with one control, then unloads the add-in.
    /// Usage: WordHost [document.docx] [--control id[:tag]] [Callback ...]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var path = args.FirstOrDefault(a => a.EndsWith(".docx", StringComparison.OrdinalIgnoreCase));
            var controlAt = Array.IndexOf(args, "--control");
            var control = controlAt >= 0 && controlAt + 1 < args.Length ? args[controlAt + 1].Split(new[] { ':' }, 2) : new[] { "" };
            var callbacks = args.Where((a, i) => a != path && (controlAt < 0 || i != controlAt && i != controlAt + 1)).ToList();

            var word = new NetOffice.WordApi.Application();
            var addin = new RalreLin.Addin.Addin();
            Array custom = new object[0];

            addin.OnConnection(word, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            Console.WriteLine(addin.GetCustomUI("Microsoft.Word.Document"));
            addin.CTPFactoryAvailable(new ICTPFactory(word));
            addin.Ribbon_Load(new IRibbonUI());

            if (path != null)
            {
                word.Documents.Open(path);
            }
            else
            {
                word.Documents.Add();
            }

            var ribbonControl = new IRibbonControl(control[0], control.Length > 1 ? control[1] : "", word.ActiveWindow);

            foreach (var name in callbacks)
            {
                // The callback's further parameters (pressed, index, text, cancel) get their
                // defaults, as for a plain click.
                var method = typeof(RalreLin.Addin.Addin).GetMethod(name);
                var arguments = method.GetParameters().Skip(1)
                    .Select(p => p.ParameterType.GetElementType() ?? p.ParameterType)
                    .Select(t => t == typeof(string) ? "" : Activator.CreateInstance(t))
                    .Prepend(ribbonControl).ToArray();
                var result = method.Invoke(addin, arguments);
                Console.WriteLine("{0}({1}) = {2}", name, ribbonControl.Id, method.ReturnType == typeof(void) ? "done" : result);
            }

            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
