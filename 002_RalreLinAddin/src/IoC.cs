/*
 * Registers this assembly's services with Autofac: RalreLin as one shared instance, the checks
 * runner, and, by reflection, behaviours and runtime checks.
 */
using RalreLin.Addin.Behaviours;
using Autofac;

namespace RalreLin.Addin
{
    public class IoC : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RalreLin>().AsSelf().SingleInstance();
            builder.RegisterType<RuntimeChecks.RuntimeChecks>().AsSelf();

            var accessedAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // BaseType must match exactly, so AfterSaveBehaviour subclasses are registered only
            // under AfterSaveBehaviour, and a class two levels below either base is not picked up.
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => t.BaseType == typeof(Behaviour)).As<Behaviour>();
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => t.BaseType == typeof(AfterSaveBehaviour)).As<AfterSaveBehaviour>();
            builder.RegisterAssemblyTypes(accessedAssembly).Where(t => typeof(RuntimeChecks.IRuntimeCheck).IsAssignableFrom(t)).As<RuntimeChecks.IRuntimeCheck>();
        }
    }
}
