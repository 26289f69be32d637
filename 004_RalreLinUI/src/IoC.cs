using Autofac;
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
        /// Registers the UI's views, view models, ribbon and task panes with Autofac.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            var accessedAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            builder.RegisterType<AuthenticatedInvoker>().As<IAuthenticatedInvoker>().SingleInstance();
            builder.RegisterType<DocumentProtectedInvoker>().As<IDocumentProtectedInvoker>().SingleInstance();
            builder.RegisterType<LongActionFactory>().As<ILongActionFactory>().SingleInstance();
            builder.RegisterType<UiHelpers>().As<IUiHelpers>().SingleInstance();

            // A new window and a new view model every time one is resolved.
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => t.IsSubclassOf(typeof(ViewBase))).AsSelf();
            builder.RegisterAssemblyTypes(accessedAssembly)
                .Where(t => typeof(IViewModelBase).IsAssignableFrom(t) || typeof(ITaskPaneViewModelBase).IsAssignableFrom(t))
                .AsSelf()
                .AsImplementedInterfaces();

            builder.RegisterType<TaskPanesManager>().As<ITaskPanesManager>().SingleInstance();

            // One ribbon: WordRibbon registers the global message handlers, and the factory keeps
            // the IRibbonUI that Word hands over in Ribbon_Load.
            builder.RegisterType<AuthenticationInterceptor>().AsSelf();
            builder.RegisterType<DocumentsProtectionInterceptor>().AsSelf();
            builder.RegisterAssemblyTypes(accessedAssembly)
                .Where(t => t.IsSubclassOf(typeof(RibbonGroup)))
                .AsSelf()
                .SingleInstance();
            builder.RegisterType<WordRibbon>().AsSelf().As<IWordRibbon>().SingleInstance();
            builder.RegisterType<RibbonFactory>().As<IRibbonFactory>().SingleInstance();
        }
    }
}
