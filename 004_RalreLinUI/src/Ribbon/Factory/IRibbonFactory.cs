/*
 * Contract for the object that answers Office ribbon callbacks. It supplies the custom UI markup,
 * receives the ribbon on load, handles action callbacks and answers property getters. Every
 * callback receives the IRibbonControl it fired for, so one implementation can serve many controls
 * by telling them apart through that argument.
 */
using RalreLin.UI.Utils;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using System.Drawing;

namespace RalreLin.UI.Ribbon.Factory
{
    public interface IRibbonFactory
    {
        /// <summary>
        /// Office asks for ribbon markup by ribbon id; the returned string is the customUI XML.
        /// </summary>
        string GetCustomUi(string ribbonId);

        /// <summary>
        /// Receives the IRibbonUI handle, through which the ribbon can be invalidated so Office
        /// calls the getters below again.
        /// </summary>
        void Ribbon_Load(IRibbonUI ribbonUi);

        #region OnActions

        CallbackTarget GetActionMethodCallbackTarget(IRibbonControl control);

        void OnAction(IRibbonControl control);

        bool? OnCommandAction(IRibbonControl control);

        /// <summary>
        /// Toggle variant of the action callback, where pressed is the control's new state after
        /// the click.
        /// </summary>
        bool? OnCommandActionToggle(IRibbonControl control, bool pressed);

        void OnDynamicMenuAction(IRibbonControl control);

        /// <summary>
        /// Matches the dropDown and gallery action signature, where Office passes the chosen item's
        /// id and its zero-based index.
        /// </summary>
        void SelectionOnAction(IRibbonControl control, string selectedId, int selectedIndex);

        void PressedOnAction(IRibbonControl control, bool pressed);

        #endregion OnActions

        #region GetProperties

        string GetDescription(IRibbonControl control);

        bool GetEnabled(IRibbonControl control);

        string GetImageMso(IRibbonControl control);

        string GetLabel(IRibbonControl control);

        string GetKeyTip(IRibbonControl control);

        string GetScreenTip(IRibbonControl control);

        string GetSuperTip(IRibbonControl control);

        bool GetVisible(IRibbonControl control);

        bool GetShowImage(IRibbonControl control);

        bool GetShowLabel(IRibbonControl control);

        /// <summary>
        /// Pairs with the Item getters below: Office asks for the count first, then calls each Item
        /// getter for indexes 0 through count minus 1.
        /// </summary>
        int GetItemCount(IRibbonControl control);

        string GetItemId(IRibbonControl control, int index);

        string GetItemLabel(IRibbonControl control, int index);

        string GetItemScreenTip(IRibbonControl control, int index);

        string GetItemSuperTip(IRibbonControl control, int index);

        /// <summary>
        /// A dropDown can report its selection either by item id or by index, so both getters are
        /// offered.
        /// </summary>
        string GetSelectedItemId(IRibbonControl control);

        int GetSelectedItemIndex(IRibbonControl control);

        /// <summary>
        /// Answers a dynamicMenu getContent callback, which expects the menu's XML as a string.
        /// </summary>
        string GetContent(IRibbonControl control);

        string GetText(IRibbonControl control);

        string GetTitle(IRibbonControl control);

        bool GetPressed(IRibbonControl control);

        /// <summary>
        /// RibbonControlSize chooses between the normal and the large control size.
        /// </summary>
        RibbonControlSize GetSize(IRibbonControl control);

        int GetItemHeight(IRibbonControl control);

        /// <summary>
        /// Bitmap getters serve controls whose markup uses getImage rather than a built-in imageMso
        /// name.
        /// </summary>
        Bitmap GetImage(IRibbonControl control);

        Bitmap GetItemImage(IRibbonControl control, int index);

        #endregion GetProperties

        /// <summary>
        /// Matches an editBox change callback, which passes the text the user entered.
        /// </summary>
        void OnTextChanged(IRibbonControl control, string text);

        string GetHelperText(IRibbonControl control);

        void Refresh();
    }
}
