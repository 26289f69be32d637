using Autofac;
using Autofac.Builder;
using RalreLin.Common.Extensions;
using RalreLin.Common.Statistics;
using RalreLin.UI.Interceptors;
using RalreLin.UI.Ribbon;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.Utils;

namespace RalreLin.UI
{
    public class IoC : Module
    {
        /// <summary>
        /// Registers the UI's windows, view models, ribbon and task panes with Autofac.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            var accessedAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            builder.RegisterType<AuthenticatedInvoker>().As<IAuthenticatedInvoker>().SingleInstance();
            builder.RegisterType<DocumentProtectedInvoker>().As<IDocumentProtectedInvoker>().SingleInstance();
            builder.RegisterType<LongActionFactory>().As<ILongActionFactory>().SingleInstance();
            builder.RegisterType<UiHelpers>().As<IUiHelpers>().SingleInstance();

            // A new window and a new view model each time one is resolved.
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => t.IsSubclassOf(typeof(ViewBase))).AsSelf();
            builder.RegisterAssemblyTypes(accessedAssembly)
                .Where(t => typeof(IViewModelBase).IsAssignableFrom(t) || typeof(ITaskPaneViewModelBase).IsAssignableFrom(t))
                .AsSelf()
                .AsImplementedInterfaces();

            builder.RegisterType<TaskPanesManager>().As<ITaskPanesManager>().SingleInstance();

            // One ribbon: WordRibbon registers the global message handlers, and the factory keeps
            // the IRibbonUI that Word hands over in Ribbon_Load.
            builder.RegisterType<DocumentsProtectionInterceptor>().AsSelf();
            builder.RegisterType<AuthenticationInterceptor>().AsSelf();
            builder.RegisterType<RibbonIcons>().AsSelf().SingleInstance();
            builder.RegisterType<AppGroup>().AsSelf().SingleInstance();
            builder.RegisterType<TestRibbonGroup>().AsSelf().SingleInstance();
            RegisterIntercepted(builder.RegisterType<DocumentGroup>());
            RegisterIntercepted(builder.RegisterType<EditorialUnitsGroup>());
            RegisterIntercepted(builder.RegisterType<LinksGroup>());
            RegisterIntercepted(builder.RegisterType<OthersGroup>());
            RegisterIntercepted(builder.RegisterType<SipLexGroup>());
            RegisterIntercepted(builder.RegisterType<DocumentDateGroup>());
            builder.RegisterType<WordRibbon>().AsSelf().As<IWordRibbon>().SingleInstance();
            builder.RegisterType<RibbonFactory>().As<IRibbonFactory>().SingleInstance();
        }

        /// <summary>
        /// The groups whose callbacks are virtual (those with [Statistics]) run each of them behind
        /// the interceptors: nothing happens in a protected document, the user is asked to sign in
        /// when needed, and the callback's [Statistics] action is recorded.
        /// </summary>
        private static void RegisterIntercepted<T>(IRegistrationBuilder<T, ConcreteReflectionActivatorData, SingleRegistrationStyle> registration)
        {
            registration.AsSelf().SingleInstance().InterceptedClassBy(
                typeof(DocumentsProtectionInterceptor), typeof(AuthenticationInterceptor), typeof(StatisticsInterceptor));
        }
    }
}
