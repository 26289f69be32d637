using System.Linq;
using Autofac;
using Castle.DynamicProxy;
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
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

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

            // A new window and a new view model each time one is resolved. Matched by name, so
            // that the module also loads where WPF, the base of the windows, is missing.
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => t.Name.EndsWith("View")).AsSelf();
            builder.RegisterAssemblyTypes(accessedAssembly)
                .Where(t => t.Name.EndsWith("ViewModel"))
                .AsSelf()
                .AsImplementedInterfaces();

            builder.RegisterType<TaskPanesManager>().As<ITaskPanesManager>().SingleInstance();

            // One ribbon: WordRibbon registers the global message handlers, and the factory keeps
            // the IRibbonUI that Word hands over in Ribbon_Load.
            builder.RegisterType<DocumentsProtectionInterceptor>().AsSelf();
            builder.RegisterType<AuthenticationInterceptor>().AsSelf();
            builder.RegisterType<StatisticsInterceptor>().AsSelf();
            builder.RegisterType<RibbonIcons>().AsSelf().SingleInstance();
            builder.RegisterType<AppGroup>().AsSelf().SingleInstance();
            builder.RegisterType<TestRibbonGroup>().AsSelf().SingleInstance();
            RegisterIntercepted<DocumentGroup>(builder);
            RegisterIntercepted<EditorialUnitsGroup>(builder);
            RegisterIntercepted<LinksGroup>(builder);
            RegisterIntercepted<OthersGroup>(builder);
            RegisterIntercepted<SipLexGroup>(builder);
            RegisterIntercepted<DocumentDateGroup>(builder);
            RegisterIntercepted<AddressGroup>(builder);
            builder.RegisterType<WordRibbon>().AsSelf().As<IWordRibbon>().SingleInstance();
            builder.RegisterType<RibbonFactory>().As<IRibbonFactory>().SingleInstance();
        }

        /// <summary>
        /// The groups whose callbacks are virtual (those with [Statistics]) run each of them behind
        /// the interceptors: nothing happens in a protected document, the user is asked to sign in
        /// when needed, and the callback's [Statistics] action is recorded.
        /// </summary>
        private static void RegisterIntercepted<T>(ContainerBuilder builder) where T : RibbonGroup
        {
            builder.Register(c =>
                {
                    var context = c.Resolve<IComponentContext>();
                    var arguments = typeof(T).GetConstructors().Single().GetParameters()
                        .Select(p => context.Resolve(p.ParameterType))
                        .ToArray();
                    return (T)ProxyGenerator.CreateClassProxy(typeof(T), arguments,
                        context.Resolve<DocumentsProtectionInterceptor>(),
                        context.Resolve<AuthenticationInterceptor>(),
                        context.Resolve<StatisticsInterceptor>());
                })
                .AsSelf()
                .SingleInstance();
        }
    }
}
