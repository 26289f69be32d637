/*
 * Ribbon group whose address book action resolves the search address dialog from the Autofac
 * context and shows it modally. The group reports itself as not visible.
 */
using Autofac;
using RalreLin.UI.Helpers;
using RalreLin.UI.SearchAddress;
using NetOffice.OfficeApi;
using System;

namespace RalreLin.UI.Ribbon
{
    public class AddressGroup : RibbonGroup
    {
        private readonly IComponentContext _context;

        public AddressGroup(IComponentContext context)
        {
            _context = context;
        }

        public virtual void OnAddressBook(IRibbonControl control)
        {
            // Resolution happens outside the try, so only errors thrown while the dialog runs
            // reach the handler, which also receives the view.
            var view = _context.Resolve<SearchAddressView>();

            try
            {
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleUiException(view, ex);
            }
        }

        public bool GroupVisible => false;
    }
}
