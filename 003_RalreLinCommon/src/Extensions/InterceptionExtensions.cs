using System;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Castle.DynamicProxy;

namespace RalreLin.Common.Extensions
{
    /// <summary>
    /// Attaches Castle interceptors to Autofac registrations with Castle's ProxyGenerator. The
    /// interceptors are resolved from the container, so they must be registered.
    /// </summary>
    public static class InterceptionExtensions
    {
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        /// <summary>
        /// Interface proxies: each activated instance is replaced by a proxy of all its public
        /// interfaces that runs interceptorTypes, in order, around the instance's methods. Use
        /// it only on registrations resolved through interfaces (As&lt;IService&gt;()), since
        /// the proxy is not the concrete type.
        /// Example: builder.RegisterType&lt;LexApiService&gt;().As&lt;ILexApiService&gt;().InterceptedBy(typeof(CallLogger));
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InterceptedBy<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration, params Type[] interceptorTypes)
        {
            // The handler works on the instance as object: the proxy is no TLimit.
            registration.RegistrationData.ActivatingHandlers.Add((sender, e) =>
            {
                var interfaces = e.Instance.GetType().GetInterfaces().Where(i => i.IsVisible).ToArray();
                if (interfaces.Length == 0)
                {
                    return;
                }

                var interceptors = interceptorTypes.Select(t => (IInterceptor)e.Context.Resolve(t)).ToArray();
                var proxy = ProxyGenerator.CreateInterfaceProxyWithTarget(interfaces[0], interfaces.Skip(1).ToArray(), e.Instance, interceptors);
                e.ReplaceInstance(proxy);
            });

            return registration;
        }

        /// <summary>
        /// Class proxies: the registration builds a generated subclass of the type whose
        /// virtual methods run interceptorTypes; it can be resolved as the type itself. Only
        /// virtual methods are intercepted.
        /// Example: builder.RegisterType&lt;AppGroup&gt;().AsSelf().InterceptedClassBy(typeof(StatisticsInterceptor));
        /// </summary>
        public static IRegistrationBuilder<TLimit, ConcreteReflectionActivatorData, TStyle> InterceptedClassBy<TLimit, TStyle>(
            this IRegistrationBuilder<TLimit, ConcreteReflectionActivatorData, TStyle> registration, params Type[] interceptorTypes)
        {
            registration.ActivatorData.ImplementationType = ProxyGenerator.ProxyBuilder.CreateClassProxyType(
                registration.ActivatorData.ImplementationType, Type.EmptyTypes, ProxyGenerationOptions.Default);

            return registration.OnPreparing(e =>
            {
                var interceptors = interceptorTypes.Select(t => (IInterceptor)e.Context.Resolve(t)).ToArray();
                e.Parameters = new Parameter[] { new PositionalParameter(0, interceptors) }.Concat(e.Parameters).ToArray();
            });
        }
    }
}
