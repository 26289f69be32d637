using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using RalreLin.UI.Helpers;

namespace RalreLin.UI.Ribbon.Factory
{
    /// <summary>
    /// Answers Word's ribbon callbacks by routing each one to a member of the WordRibbon or of one
    /// of its groups. The control's tag names the targets: its first entry without a key is the
    /// target of the action ("Links.OnShowLinks"), and "getLabel=Links.GetShowLinksLabel" names
    /// the target of the callback given by the XML attribute before the '='. Entries are separated
    /// by ';'. A target without a group is a member of the WordRibbon itself.
    /// </summary>
    public class RibbonFactory : IRibbonFactory
    {
        /// <summary>
        /// Logical name of the embedded ribbon XML.
        /// </summary>
        private const string CustomUiResourceName = "RalreLin.UI.Ribbon.CustomUI.xml";

        /// <summary>
        /// Built-in commands the ribbon XML repurposes. A command has no tag, so its target is
        /// found by its idMso.
        /// </summary>
        private static readonly Dictionary<string, string> RepurposedCommands = new Dictionary<string, string>
        {
            { "FilePrintPreview", "Links.OnOpenPrintPreview" }
        };

        private readonly IWordRibbon _wordRibbon;
        private IRibbonUI _ribbonUi;

        public RibbonFactory(IWordRibbon wordRibbon)
        {
            _wordRibbon = wordRibbon;
            _wordRibbon.PropertyChanged += (sender, args) => Refresh();
        }

        public string GetCustomUi(string ribbonId)
        {
            using (var stream = typeof(RibbonFactory).Assembly.GetManifestResourceStream(CustomUiResourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUi)
        {
            _ribbonUi = ribbonUi;
        }

        public void Refresh()
        {
            _ribbonUi?.Invalidate();
        }

        #region Routing

        public CallbackTarget GetActionMethodCallbackTarget(IRibbonControl control)
        {
            return GetCallbackTarget(control, null);
        }

        /// <summary>
        /// The target named in the control's tag for the given callback (its XML attribute name),
        /// or for the action when callback is null; null when the tag names none.
        /// </summary>
        internal CallbackTarget GetCallbackTarget(IRibbonControl control, string callback)
        {
            if (string.IsNullOrEmpty(control.Tag))
            {
                return callback == null && control.Id != null && RepurposedCommands.TryGetValue(control.Id, out var command)
                    ? new CallbackTarget(command)
                    : null;
            }

            foreach (var entry in control.Tag.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = entry.IndexOf('=');
                if (callback == null && separator < 0)
                {
                    return new CallbackTarget(entry.Trim());
                }
                if (callback != null && separator > 0 && entry.Substring(0, separator).Trim() == callback)
                {
                    return new CallbackTarget(entry.Substring(separator + 1).Trim());
                }
            }

            return null;
        }

        /// <summary>
        /// The object that holds the target's member: the group named by the target, or the
        /// WordRibbon when it names none.
        /// </summary>
        private object GetTargetOwner(CallbackTarget target)
        {
            if (target.ViewModel == null)
            {
                return _wordRibbon;
            }

            return _wordRibbon.GetType().GetProperty(target.ViewModel).GetValue(_wordRibbon, null);
        }

        /// <summary>
        /// A property target gives its value; a method target is called with the control followed
        /// by the callback's own arguments.
        /// </summary>
        private object Invoke(CallbackTarget target, IRibbonControl control, params object[] arguments)
        {
            var owner = GetTargetOwner(target);
            var property = owner.GetType().GetProperty(target.Method);
            if (property != null)
            {
                return property.GetValue(owner, null);
            }

            var method = owner.GetType().GetMethod(target.Method);
            return method.Invoke(owner, new object[] { control }.Concat(arguments).ToArray());
        }

        /// <summary>
        /// Runs an action target. An exception of the target is shown to the user, not passed to
        /// Word.
        /// </summary>
        private object RouteAction(IRibbonControl control, params object[] arguments)
        {
            var target = GetActionMethodCallbackTarget(control);
            if (target == null)
            {
                return null;
            }

            try
            {
                return Invoke(target, control, arguments);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleUiException(this, e);
                return null;
            }
        }

        /// <summary>
        /// The value of a getter target; defaultValue when the control names none.
        /// </summary>
        private T RouteGet<T>(IRibbonControl control, string callback, T defaultValue, params object[] arguments)
        {
            var target = GetCallbackTarget(control, callback);
            if (target == null)
            {
                return defaultValue;
            }

            return (T)Invoke(target, control, arguments);
        }

        #endregion

        #region OnActions

        public void OnAction(IRibbonControl control)
        {
            RouteAction(control);
        }

        public bool? OnCommandAction(IRibbonControl control)
        {
            return (bool?)RouteAction(control);
        }

        public bool? OnCommandActionToggle(IRibbonControl control, bool pressed)
        {
            return (bool?)RouteAction(control, pressed);
        }

        public void OnDynamicMenuAction(IRibbonControl control)
        {
            RouteAction(control);
        }

        public void SelectionOnAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            RouteAction(control, selectedId, selectedIndex);
        }

        public void PressedOnAction(IRibbonControl control, bool pressed)
        {
            RouteAction(control, pressed);
        }

        public void OnTextChanged(IRibbonControl control, string text)
        {
            RouteAction(control, text);
        }

        #endregion

        #region GetProperties

        public string GetDescription(IRibbonControl control) => RouteGet<string>(control, "getDescription", null);

        /// <summary>
        /// A control that names no enabled member of its own is enabled as the WordRibbon decides.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            return GetCallbackTarget(control, "getEnabled") == null
                ? _wordRibbon.GetEnabled(control)
                : RouteGet(control, "getEnabled", true);
        }

        public string GetImageMso(IRibbonControl control) => RouteGet<string>(control, "getImageMso", null);

        public string GetLabel(IRibbonControl control) => RouteGet<string>(control, "getLabel", null);

        public string GetKeyTip(IRibbonControl control) => RouteGet<string>(control, "getKeytip", null);

        public string GetScreenTip(IRibbonControl control) => RouteGet<string>(control, "getScreentip", null);

        public string GetSuperTip(IRibbonControl control) => RouteGet<string>(control, "getSupertip", null);

        public bool GetVisible(IRibbonControl control) => RouteGet(control, "getVisible", true);

        public bool GetShowImage(IRibbonControl control) => RouteGet(control, "getShowImage", true);

        public bool GetShowLabel(IRibbonControl control) => RouteGet(control, "getShowLabel", true);

        public int GetItemCount(IRibbonControl control) => RouteGet(control, "getItemCount", 0);

        public string GetItemId(IRibbonControl control, int index) => RouteGet<string>(control, "getItemID", null, index);

        public string GetItemLabel(IRibbonControl control, int index) => RouteGet<string>(control, "getItemLabel", null, index);

        public string GetItemScreenTip(IRibbonControl control, int index) => RouteGet<string>(control, "getItemScreentip", null, index);

        public string GetItemSuperTip(IRibbonControl control, int index) => RouteGet<string>(control, "getItemSupertip", null, index);

        public string GetSelectedItemId(IRibbonControl control) => RouteGet<string>(control, "getSelectedItemID", null);

        public int GetSelectedItemIndex(IRibbonControl control) => RouteGet(control, "getSelectedItemIndex", 0);

        public string GetContent(IRibbonControl control) => RouteGet<string>(control, "getContent", null);

        public string GetText(IRibbonControl control) => RouteGet<string>(control, "getText", null);

        public string GetTitle(IRibbonControl control) => RouteGet<string>(control, "getTitle", null);

        public bool GetPressed(IRibbonControl control) => RouteGet(control, "getPressed", false);

        public RibbonControlSize GetSize(IRibbonControl control) => RouteGet(control, "getSize", default(RibbonControlSize));

        public int GetItemHeight(IRibbonControl control) => RouteGet(control, "getItemHeight", 0);

        public Bitmap GetImage(IRibbonControl control) => RouteGet<Bitmap>(control, "getImage", null);

        public Bitmap GetItemImage(IRibbonControl control, int index) => RouteGet<Bitmap>(control, "getItemImage", null, index);

        public string GetHelperText(IRibbonControl control) => RouteGet<string>(control, "getHelperText", null);

        #endregion
    }
}
