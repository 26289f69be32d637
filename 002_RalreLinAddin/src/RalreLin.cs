/*
 * Runs the add-in's one-time start-up work in Init, which Addin calls after the Word wrapper is
 * set. It tags log4net output with the Word version and process id, upgrades user settings once
 * and sets the app domain's zone evidence. It then hooks hot keys to window activation, runs all
 * behaviours in priority order and initialises the MvvmLight dispatcher helper.
 */
using RalreLin.Common;
using RalreLin.Common.KeyboardShortcuts;
using RalreLin.Common.Logging;
using RalreLin.Word;
using RalreLin.Addin.Behaviours;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using Autofac;
using System.Linq;
using System.Collections.Generic;
using log4net;
using S = RalreLin.Common.Properties.Settings;

namespace RalreLin.Addin
{
    public class RalreLin
    {
        private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(RalreLin));

        private readonly IComponentContext _context;
        private readonly IHotKeyManager _hotKeyManager;
        private readonly IRalreLinWindow _window;
        private readonly IApplication _application;

        public RalreLin(IComponentContext context, IHotKeyManager hotKeyManager, IRalreLinWindow window, IApplication application)
        {
            _context = context;
            _hotKeyManager = hotKeyManager;
            _window = window;
            _application = application;
        }

        public void Init()
        {
            // Runs first so that everything logged after it carries these properties.
            AddLoggerProperties();
            InitializeConfiguration();
            AddMyComputerZoneToCurrentAppDomainEvidence();
            InitializeHotKeys();
            ExecuteBehaviours();
            // Captures the dispatcher of the thread that calls Init, which is the thread Word
            // calls OnConnection on.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        }

        private void InitializeConfiguration()
        {
            // The saved flag makes the upgrade from an earlier installed version's settings happen
            // once; later starts return here.
            if (S.Default.SettingsUpgraded)
            {
                return;
            }

            S.Default.Upgrade();
            S.Default.SettingsUpgraded = true;
            S.Default.Save();
        }

        /// <summary>
        /// Chwyta shortcuty pomimo tego ze okienko LE jest aktywne.
        /// </summary>
        private void InitializeHotKeys()
        {
            // The handler ignores its argument and passes the window's current ActiveWindowHandle
            // as an int.
            _window.WindowHandleUpdated += window => _hotKeyManager.OnWindowActivateHandler(_window.ActiveWindowHandle.ToInt32());
        }

        private void ExecuteBehaviours()
        {
            // The flag is true only while AfterSaveBehaviour instances are created and false for
            // the plain Behaviour ones. Anything that reads it during construction sees a
            // different value for each group.
            Global.InjectDocumentWrapper = true;
            var allBehaviours = _context.Resolve<IEnumerable<AfterSaveBehaviour>>().Cast<Behaviour>().ToList();

            Global.InjectDocumentWrapper = false;
            allBehaviours.AddRange(_context.Resolve<IEnumerable<Behaviour>>());

            // Sorted by Priority with the full type name as tie-break, so equal priorities still
            // run in a fixed order, e.g. A.Foo before B.Bar.
            var behaviours = allBehaviours.OrderBy(b => b.Priority).ThenBy(b => b.GetType().FullName);

            foreach (var behaviour in behaviours)
            {
                behaviour.Execute();
            }
        }

        private void AddMyComputerZoneToCurrentAppDomainEvidence()
        {
            var evidence = new Evidence();
            evidence.AddHostEvidence(new Zone(System.Security.SecurityZone.MyComputer));

            var domain = Thread.GetDomain();

            // Uses reflection to reach the non-public _SecurityIdentity field of the current
            // AppDomain, then replaces it with evidence naming only the MyComputer zone.
            var fieldInfo = domain.GetType().GetField(
              "_SecurityIdentity", BindingFlags.Instance | BindingFlags.NonPublic);

            fieldInfo.SetValue(domain, evidence);
        }

        private void AddLoggerProperties()
        {
            GlobalContext.Properties["WordVersion"] = _application.Version;
            GlobalContext.Properties["WordId"] = System.Diagnostics.Process.GetCurrentProcess().Id;
        }
    }
}
