using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;
using RalreLin.UI.Utils;

namespace RalreLin.UI
{
    /// <summary>
    /// Base for the window view models. Validation comes from the [Validate] attribute of each
    /// property: its validator's message is the property's error, and IsValid holds when no
    /// validated property has one.
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase, IViewModelBase
    {
        protected readonly ILog Logger;

        /// <summary>
        /// Names of the properties IsValid checks. When null, every property carrying [Validate]
        /// is checked.
        /// </summary>
        protected string[] FieldsToValidate;

        public event EventHandler RequestClose;
        public event Action<Visibility> RequestVisibility;

        protected ViewModelBase()
        {
            Logger = Common.Logging.Logger.GetLoggerInstance(GetType());
        }

        /// <summary>
        /// Asked before the view is shown; false keeps it closed.
        /// </summary>
        public virtual bool CanShowView => true;

        /// <summary>
        /// Called when the view closes.
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Receives the argument of the OpenWindowMessage that opened the view.
        /// </summary>
        public virtual void SetMessageArgument(object argument)
        {
        }

        protected void RaiseRequestClose(EventArgs e = null)
        {
            RequestClose?.Invoke(this, e ?? EventArgs.Empty);
        }

        #region IDataErrorInfo

        public string this[string columnName] => GetValidation(columnName);

        /// <summary>
        /// Errors are reported per property only.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Runs the validator named by the property's [Validate] attribute on the property's value;
        /// a property without the attribute has no error.
        /// </summary>
        protected virtual string GetValidation(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            var attribute = property?.GetCustomAttribute<ValidateAttribute>();
            if (attribute == null)
            {
                return null;
            }

            var validator = Activator.CreateInstance(attribute.ValidatorType);
            var validate = attribute.ValidatorType.GetMethod("Validate");
            return (string)validate.Invoke(validator, new[] { this, property.GetValue(this) });
        }

        protected bool IsValid()
        {
            var fields = FieldsToValidate ?? GetType().GetProperties()
                .Where(p => p.GetCustomAttribute<ValidateAttribute>() != null)
                .Select(p => p.Name)
                .ToArray();
            return fields.All(f => GetValidation(f) == null);
        }

        #endregion
    }
}
