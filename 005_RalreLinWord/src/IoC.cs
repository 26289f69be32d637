using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Castle.Core.Internal;
using RalreLin.Common;
using RalreLin.Common.Extensions;
using RalreLin.Common.Logging;
using RalreLin.Word.Interceptors;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;

namespace RalreLin.Word
{
    public class IoC : Autofac.Module
    {
        /// <summary>
        /// Registers the Word assembly's types with Autofac: the Word wrappers as single instances,
        /// and every logic and sublogic class as its interfaces, with the interceptors its
        /// attributes ask for.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WordApplication>().As<IApplication>().SingleInstance();
            builder.RegisterType<RalreLinWindow>().As<IRalreLinWindow>().SingleInstance();
            builder.RegisterType<WordSaveEventsWrapper>().As<IWordSaveEventsWrapper>().SingleInstance();
            builder.RegisterType<WordProcessingDocumentFactory>().As<IWordProcessingDocumentFactory>().SingleInstance();
            builder.RegisterType<RestoreSelectionScopeFactory>().As<IRestoreSelectionScopeFactory>();

            // One document for the whole add-in. Resolved while Global.InjectDocumentWrapper is set
            // (the after-save behaviours), it gets the save-events wrapper, which raises
            // DocumentSaved; the wrapper is made only then.
            builder.RegisterType<RalreLinDocument>().AsSelf().SingleInstance();
            builder.Register(c =>
            {
                var document = c.Resolve<RalreLinDocument>();
                if (Global.InjectDocumentWrapper)
                {
                    document.AttachSaveEvents(c.Resolve<IWordSaveEventsWrapper>());
                }

                return document;
            }).As<IRalreLinDocument>();

            // TimeLogger is registered by Common's module.
            builder.RegisterType<UndoClearInterceptor>();

            var logicTypes = ThisAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract &&
                (typeof(IRalreLinLogic).IsAssignableFrom(t) || typeof(IRalreLinSublogic).IsAssignableFrom(t)));

            foreach (var type in logicTypes)
            {
                var registration = builder.RegisterType(type).AsImplementedInterfaces();
                var interceptors = GetInterceptors(type);
                if (interceptors.Length > 0)
                {
                    registration.InterceptedBy(interceptors);
                }

                // A class whose fields change after construction (results, events, a pending
                // renumbering) is shared, so every caller sees the same state.
                if (type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.IsInitOnly))
                {
                    registration.SingleInstance();
                }
            }
        }

        /// <summary>
        /// [UndoClear] on the class asks for UndoClearInterceptor, [LogTime] on any of its methods
        /// for TimeLogger.
        /// </summary>
        private static Type[] GetInterceptors(Type type)
        {
            var interceptors = new List<Type>();
            if (type.GetAttribute<UndoClearAttribute>() != null)
            {
                interceptors.Add(typeof(UndoClearInterceptor));
            }

            if (type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(m => m.GetAttribute<LogTimeAttribute>() != null))
            {
                interceptors.Add(typeof(TimeLogger));
            }

            return interceptors.ToArray();
        }
    }
}
