/*
 * Decides whether the current user may run a ribbon control's action. The control's callback
 * target names a property on WordRibbon and a method on that property's type. Attributes on that
 * method choose the rule, and anything unresolved falls back to plain authentication.
 */
using RalreLin.Common.Authentication;
using NetOffice.OfficeApi;
using System;
using System.Linq;

namespace RalreLin.UI.Ribbon.Factory
{
    class RibbonAuthorization
    {
        private readonly IRibbonFactory _ribbonFactory;
        private readonly IAuthenticationContext _authenticationContext;

        public RibbonAuthorization(IRibbonFactory ribbonFactory, IAuthenticationContext authenticationContext)
        {
            _ribbonFactory = ribbonFactory;
            _authenticationContext = authenticationContext;
        }

        public bool CanExecute(IRibbonControl control)
        {
            var target = _ribbonFactory.GetActionMethodCallbackTarget(control);

            // Controls with no callback target only need a logged-in user.
            if (target == null)
            {
                return _authenticationContext.Authenticated;
            }

            var groupType = typeof(WordRibbon).GetProperty(target.ViewModel).PropertyType;
            var method = groupType.GetMethod(target.Method);
            try
            {
                // Unauthenticated is checked first, so it wins when a method carries both
                // attributes.
                var unautheticatedAttribute = method.GetCustomAttributes(typeof(UnauthenticatedAttribute), false).FirstOrDefault() as UnauthenticatedAttribute;
                if (unautheticatedAttribute != null)
                {
                    return true;
                }
                var authorizedAttribute = method.GetCustomAttributes(typeof(AuthorizedAttribute), false).FirstOrDefault() as AuthorizedAttribute;
                if (authorizedAttribute != null)
                {
                    return _authenticationContext.HasPrivilege(authorizedAttribute.Privilege);
                }
            }
            catch(Exception)
            {
            }

            // Reached when neither attribute is present or when reflection inside the try throws,
            // for example when the method name isn't found on the group type.
            return _authenticationContext.Authenticated;
        }
    }
}
