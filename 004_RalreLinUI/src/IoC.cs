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
            builder.RegisterType<StatisticsInterceptor>().AsSelf();
            foreach (var groupType in accessedAssembly.GetTypes().Where(t => t.IsSubclassOf(typeof(RibbonGroup))))
            {
                if (groupType.GetMethods().Any(m => m.DeclaringType == groupType && m.IsVirtual && !m.IsFinal))
                {
                    RegisterIntercepted(builder, groupType);
                }
                else
                {
                    builder.RegisterType(groupType).AsSelf().SingleInstance();
                }
            }
            builder.RegisterType<WordRibbon>().AsSelf().As<IWordRibbon>().SingleInstance();
            builder.RegisterType<RibbonFactory>().As<IRibbonFactory>().SingleInstance();
        }

        /// <summary>
        /// A ribbon group whose callbacks are virtual runs each of them behind the interceptors:
        /// nothing happens in a protected document, the user is asked to sign in when needed, and
        /// the [Statistics] attribute of the callback is recorded.
        /// </summary>
        private static void RegisterIntercepted(ContainerBuilder builder, System.Type groupType)
        {
            builder.Register(c =>
                {
                    var context = c.Resolve<IComponentContext>();
                    var arguments = groupType.GetConstructors().Single().GetParameters()
                        .Select(p => context.Resolve(p.ParameterType))
                        .ToArray();
                    return ProxyGenerator.CreateClassProxy(groupType, arguments,
                        context.Resolve<DocumentsProtectionInterceptor>(),
                        context.Resolve<AuthenticationInterceptor>(),
                        context.Resolve<StatisticsInterceptor>());
                })
                .As(groupType)
                .SingleInstance();
        }
    }
}
