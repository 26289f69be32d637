/*
 * Hosts the Word COM add-in. OnConnection sets up logging and the per-user registry entry, builds
 * an Autofac container and runs the runtime checks. Only after that does it resolve the document
 * wrapper, the main RalreLin object, the ribbon factory and the task pane manager. Those services
 * live in fields that OnDisconnection tears down and that the ribbon callbacks forward to. Test
 * mode, a critical check failure or an exception leaves some of those fields null, so GetCustomUI
 * and OnDisconnection test them before use. The static register and unregister functions run
 * during COM registration, outside Word, and touch only the machine-wide registry key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Resources;
using System.Windows;
using System.ComponentModel.Design;
using Autofac;
using RalreLin.Common;
using RalreLin.Common.Logging;
using RalreLin.UI;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.TaskPanes;
using RalreLin.Word;
using log4net;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Reflection;
using RalreLin.Addin.RuntimeChecks;
using RalreLin.Common.KeyboardShortcuts;
using RalreLin.UI.Properties;
using GalaSoft.MvvmLight.Threading;

namespace RalreLin.Addin
{
    [ComVisible(true)]
    [ProgId(ProgId)]
    [Guid("19549CF5-7F5D-4740-A1C5-3B38ABB975EA")]
    public class Addin : NetOffice.WordApi.Tools.COMAddin, IDTExtensibility2, IAddin
    {
        /// <summary>
        /// Serves both as the COM ProgId in the attribute above the class and as the registry
        /// subkey name that RegistryHelper creates and deletes, so the two always match.
        /// </summary>
        internal const string ProgId = "RalreLin.Addin";
        internal const string FriendlyName = "RalreLin";
        internal const string Description = "RalreLin Word Addin by Solritia Dalnovik Polska SA";

        private static readonly ILog Log = Logger.GetLoggerInstance(typeof(Addin));
        private NetOffice.WordApi.Application _application;
        private IApplication _leApplication;
        private RalreLin _ralreLin;
        private IRalreLinDocument _document;
        private ITaskPanesManager _taskPanesManager;
        private IRibbonFactory _ribbonFactory;

        /// <summary>
        /// Static so that PluginReloadedRuntimeCheck can read the mode without a reference to this
        /// instance.
        /// </summary>
        internal static ext_ConnectMode ConnectionMode { get; private set; }

        /// <summary>
        /// These three let services resolved as IAddin reach the task pane collection, factory and
        /// instances held by the NetOffice base class.
        /// </summary>
        public NetOffice.OfficeApi.Tools.CustomTaskPaneCollection AddinTaskPanes => TaskPanes;

        public ICTPFactory AddinCtpFactory => TaskPaneFactory;

        public List<NetOffice.WordApi.Tools.ITaskPane> AddinTaskPaneInstances => TaskPaneInstances;


        /// <summary>
        /// Occurs when the host application loads an add-in. You can use the OnConnection event procedure to initialize your add-in.
        /// </summary>
        /// <param name="Application">An application that is hosting the component as a Visual Basic Extensibility (VBE) add-in, model add-in, or Automation (language) add-in.</param>
        /// <param name="ConnectMode">Defines how the component was loaded.</param>
        /// <param name="AddInInst">The instance of the COM add-in object.</param>
        /// <param name="custom">A new array of values that is always passed as an empty array (Visual Basic) or an empty Value (Visual C#) for VBE or Automation add-ins. However, for all other add-ins, this is an array of values passed from the host application.</param>
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            try
            {
                // Stored first so the reload check, which runs much later in this method, sees the
                // mode Word connected with.
                Addin.ConnectionMode = ConnectMode;

                // Assigns rather than adds, so the protocol set for outgoing ServicePointManager
                // connections in this process becomes TLS 1.2 alone.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Any request for an assembly named Autofac, whatever version it asks for, is
                // answered with the Autofac assembly already loaded; other names return null, so
                // the normal load failure follows.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    var name = new AssemblyName(args.Name);
                    if (name.Name == "Autofac")
                    {
                        return typeof(IComponentContext).Assembly;
                    }

                    return null;
                };

                Logger.Setup();

                // Runs on every connection, before the test-mode exit, so the current user's
                // LoadBehavior value is rewritten even when nothing else starts.
                RegistryHelper.SetUserLoadBehaviour();

                // Returns before the container exists, leaving every service field null;
                // OnDisconnection and GetCustomUI handle that case.
                if (TestMode.Enabled)
                {
                    Log.Info("Running in test mode.");
                    return;
                }

                Log.Info("Connecting addin.");
                Log.InfoFormat("Version {0}.", Global.Version);

                // Wraps the raw COM object Word passes in; this wrapper is what the container, and
                // through it the Word version checks, receive.
                _application = new NetOffice.WordApi.Application(null, Application);
                Log.InfoFormat("Word version {0}.", _application.Version);

                var containerBuilder = new ContainerBuilder();

                // The last module is this assembly's own IoC, which adds RalreLin, the checks
                // runner, the checks and the behaviours.
                containerBuilder.RegisterModule<Common.IoC>();
                containerBuilder.RegisterModule<Word.IoC>();
                containerBuilder.RegisterModule<UI.IoC>();
                containerBuilder.RegisterModule<IoC>();

                // Registered as instances so the container hands out this add-in and this same
                // Word wrapper instead of building new ones.
                containerBuilder.RegisterInstance(this).As<IAddin>().SingleInstance();
                containerBuilder.RegisterInstance(_application).AsSelf().SingleInstance();

                Global.Container = containerBuilder.Build();

                // Every check registered for this assembly runs, and its errors are gathered,
                // before any user-facing service is built.
                var runtimeErrors = Global.Container.Resolve<RuntimeChecks.RuntimeChecks>().CheckForErrors();

                if (runtimeErrors.Count > 0)
                {
                    // When any error is critical, the non-critical ones are dropped, so the
                    // message and the log show only critical errors; one critical and one
                    // non-critical error leave a list of one.
                    var anyCritical = runtimeErrors.Any(e => e.Critical);

                    if (anyCritical)
                    {
                        runtimeErrors = runtimeErrors.Where(e => e.Critical).ToList();
                    }

                    var errorsDescription = (anyCritical ? Resources.RuntimeError_CriticalMessage : Resources.RuntimeError_Message) + Environment.NewLine;

                    // Collects each numeric code followed by ", ". The loop runs at least once
                    // here, so cutting the last two characters removes only the trailing comma and
                    // space.
                    var runtimeCheckResult = "Runtime checks result: ";

                    foreach (var error in runtimeErrors)
                    {
                        errorsDescription += "- " + error.Description + Environment.NewLine;
                        runtimeCheckResult += ((int)error.Code) + ", ";
                    }

                    Log.Warn(runtimeCheckResult.Substring(0, runtimeCheckResult.Length - 2));

                    UI.MessageBox.Show(errorsDescription, UI.Properties.Resources.Name,
                        MessageBoxButton.OK, anyCritical ? MessageBoxImage.Error : MessageBoxImage.Warning);

                    // Non-critical errors are only shown, and start-up continues after the box is
                    // closed; critical ones end the method with every service field still null.
                    if (anyCritical)
                    {
                        Log.Warn("Runtime checks failed, stopping here.");
                        return;
                    }
                }

                Log.Info("Runtime checks completed.");

                // The order matters. The application wrapper is set before the document events are
                // connected and before RalreLin.Init, which reads the Word version for logging.
                _leApplication = Global.Container.Resolve<IApplication>();
                _leApplication.SetApplication(_application);

                _document = Global.Container.Resolve<IRalreLinDocument>();
                _document.ConnectEvents();

                _ralreLin = Global.Container.Resolve<RalreLin>();
                _ralreLin.Init();

                _ribbonFactory = Global.Container.Resolve<IRibbonFactory>();

                _taskPanesManager = Global.Container.Resolve<ITaskPanesManager>();

                Log.Info("Addin connected successfully.");
            }
            catch (Exception e)
            {
                // The exception may come from any step. Events are disconnected only if the
                // document wrapper was already resolved, and the other fields keep whatever state
                // the failure left.
                Log.Fatal(e);
                if (_document != null)
                {
                    _document.DisconnectEvents();
                }

                UI.MessageBox.Show(Resources.RuntimeError_Fatal, UI.Properties.Resources.Name,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Occurs when the host application unloads an add-in. You can use the OnDisconnection event procedure to free resources loaded by your add-in.
        /// </summary>
        /// <param name="RemoveMode">Defines how the component was unloaded.</param>
        /// <param name="custom">A new array of values that is always passed as an empty array (Visual Basic) or an empty value (Visual C#) for Visual Basic Extensibility (VBE) or Automation add-ins. However, for all other add-ins, this is an array of values passed from the host application.</param>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            try
            {
                // Each step is null-guarded because connection may have stopped early in test mode
                // or after a critical check.
                if (_taskPanesManager != null)
                {
                    // Task panes are removed first, before the Word application wrapper is
                    // disposed below.
                    _taskPanesManager.RemoveTaskPanes();
                }

                if (_application?.Application != null)
                {
                    _application.Application.Dispose();
                }

                if (_document != null)
                {
                    _document.SuspendEvents();
                    _document.DisconnectEvents();
                }

                // Clearing the factory makes any later GetCustomUI call fall back to the base
                // class.
                _ribbonFactory = null;

                // Disposed last, after the steps above have used the services it created; it is
                // null in test mode, where it was never built.
                Global.Container?.Dispose();

                Log.Info("Addin disconnected.");
            }
            catch (COMException e)
            {
                // Both handlers show the same message box titled with the ProgId, and neither
                // rethrows to Word.
                string message = string.Format("An error occured.{0}{0}{1}", Environment.NewLine, e.Message);
                UI.MessageBox.Show(message, ProgId, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                string message = string.Format("An error occured.{0}{0}{1}", Environment.NewLine, e.Message);
                UI.MessageBox.Show(message, ProgId, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the factory's ribbon XML for the requested ribbon ID. Before the factory is
        /// resolved, in test mode, after a stopped start or after disconnection, the base class
        /// answers.
        /// </summary>
        public override string GetCustomUI(string RibbonID)
        {
            return _ribbonFactory != null ? _ribbonFactory.GetCustomUi(RibbonID) : base.GetCustomUI(RibbonID);
        }

        /// <summary>
        /// Called by COM registration outside Word, so it sets up logging itself; a failure is
        /// logged and rethrown so the registration fails too.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            Logger.Setup();
            try
            {
                RegistryHelper.RegisterAddin();
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw;
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            // Unlike registration, a failure here is only logged as a warning and does not
            // propagate.
            Logger.Setup();
            try
            {
                RegistryHelper.UnregisterAddin();
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }
        }

        #region Ribbon callbacks

        /// <summary>
        /// Each callback named in the ribbon XML forwards to _ribbonFactory, which is set only once
        /// OnConnection gets past the runtime checks.
        /// </summary>
        public void Ribbon_Load(IRibbonUI control)
        {
            _ribbonFactory.Ribbon_Load(control);
        }

        public void OnAction(IRibbonControl control)
        {
            _ribbonFactory.OnAction(control);
        }

        public string GetText(IRibbonControl control)
        {
            return _ribbonFactory.GetText(control);
        }

        public bool GetEnabled(IRibbonControl control)
        {
            return _ribbonFactory.GetEnabled(control);
        }

        public bool GetVisible(IRibbonControl control)
        {
            return _ribbonFactory.GetVisible(control);
        }

        public Bitmap GetImage(IRibbonControl control)
        {
            return _ribbonFactory.GetImage(control);
        }

        public string GetLabel(IRibbonControl control)
        {
            return _ribbonFactory.GetLabel(control);
        }

        public string GetSuperTip(IRibbonControl control)
        {
            return _ribbonFactory.GetSuperTip(control);
        }

        public void PressedOnAction(IRibbonControl control, bool pressed)
        {
            _ribbonFactory.PressedOnAction(control, pressed);
        }

        public bool GetPressed(IRibbonControl control)
        {
            return _ribbonFactory.GetPressed(control);
        }

        public Bitmap GetItemImage(IRibbonControl control, int index)
        {
            return _ribbonFactory.GetItemImage(control, index);
        }

        public int GetItemCount(IRibbonControl control)
        {
            return _ribbonFactory.GetItemCount(control);
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            return _ribbonFactory.GetItemLabel(control, index);
        }

        public void OnTextChanged(IRibbonControl control, string text)
        {
            _ribbonFactory.OnTextChanged(control, text);
        }

        public string GetItemID(IRibbonControl control, int index)
        {
            return _ribbonFactory.GetItemId(control, index);
        }

        public void SelectionOnAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            _ribbonFactory.SelectionOnAction(control, selectedId, selectedIndex);
        }

        public void OnCommandAction(IRibbonControl control, ref bool cancel)
        {
            // A null result leaves cancel as Word passed it in; a value overrides it, and true
            // cancels Word's built-in command.
            var result = _ribbonFactory.OnCommandAction(control);

            if (result.HasValue)
            {
                cancel = result.Value;
            }
        }

        public void OnCommandActionToggle(IRibbonControl control, bool pressed, ref bool cancel)
        {
            // Same rule as OnCommandAction, for toggle commands, with the new pressed state passed
            // through.
            var result = _ribbonFactory.OnCommandActionToggle(control, pressed);

            if (result.HasValue)
            {
                cancel = result.Value;
            }
        }

        public void OnDynamicMenuAction(IRibbonControl control)
        {
            _ribbonFactory.OnDynamicMenuAction(control);
        }

        public string GetContent(IRibbonControl control)
        {
            return _ribbonFactory.GetContent(control);
        }

        #endregion
    }
}
