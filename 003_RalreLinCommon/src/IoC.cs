using Autofac;
using RalreLin.Common.Authentication;
using RalreLin.Common.Extensions;
using RalreLin.Common.KeyboardShortcuts;
using RalreLin.Common.Logging;
using RalreLin.Common.Logic.ContentFormatter;
using RalreLin.Common.Logic.SendDocumentByEmail;
using RalreLin.Common.Notifications;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using RalreLin.Common.Services.LexApi.Rest;
using RalreLin.Common.Statistics;

namespace RalreLin.Common
{
    public class IoC : Module
    {
        /// <summary>
        /// Registers Common's services as their interfaces. The signed-in user, the notifications,
        /// the hot keys, the statistics and the Lex API client (with its caches) are shared by the
        /// whole add-in. The services that call out of the add-in log their calls and timings.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CallLogger>().AsSelf();
            builder.RegisterType<TimeLogger>().AsSelf();
            builder.RegisterType<StatisticsInterceptor>().AsSelf();

            builder.RegisterType<AuthenticationContext>().As<IAuthenticationContext>().SingleInstance();
            builder.RegisterType<NotificationCenter>().As<INotificationCenter>().SingleInstance();
            builder.RegisterType<HotKeyManager>().As<IHotKeyManager>().SingleInstance();
            builder.RegisterType<StatisticsService>().As<IStatisticsService>().SingleInstance();

            builder.RegisterType<SimpleContentFormatterLogic>().As<ISimpleContentFormatterLogic>();
            builder.RegisterType<HtmlConverter>().As<IHtmlConverter>();
            builder.RegisterType<LexApiRestFactory>().As<ILexApiRestFactory>();

            // The developer console's LexApiEnabled switch takes effect when the add-in starts.
            if (Settings.Default.LexApiEnabled)
            {
                builder.RegisterType<LexApiService>().As<ILexApiService>().SingleInstance()
                    .InterceptedBy(typeof(CallLogger), typeof(TimeLogger));
            }
            else
            {
                builder.RegisterType<MockedLexApiService>().As<ILexApiService>().SingleInstance();
            }

            builder.RegisterType<SendDocumentByEmailLogic>().As<ISendDocumentByEmailLogic>()
                .InterceptedBy(typeof(CallLogger), typeof(TimeLogger));
        }
    }
}
