using Autofac;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// Common's services joined as the add-in joins them: through Common's IoC module.
    /// </summary>
    internal static class CommonContainer
    {
        public static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<IoC>();
            return builder.Build();
        }
    }
}
