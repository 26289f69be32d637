// Stand-in for Word and the NetOffice wrappers (not served here): the Word and Office enums
// that the add-in names, with Word's own values.
namespace NetOffice.WordApi.Enums
{
    /// <summary>Colours are BGR integers (red + 256·green + 65536·blue) besides these names.</summary>
    public enum WdColor
    {
        wdColorAutomatic = -16777216,
        wdColorRed = 255
    }

    /// <summary>All of Word's underline kinds: DocumentLinkStyle parses OpenXml names into them.</summary>
    public enum WdUnderline
    {
        wdUnderlineNone = 0,
        wdUnderlineSingle = 1,
        wdUnderlineWords = 2,
        wdUnderlineDouble = 3,
        wdUnderlineDotted = 4,
        wdUnderlineThick = 6,
        wdUnderlineDash = 7,
        wdUnderlineDotDash = 9,
        wdUnderlineDotDotDash = 10,
        wdUnderlineWavy = 11,
        wdUnderlineDottedHeavy = 20,
        wdUnderlineDashHeavy = 23,
        wdUnderlineDotDashHeavy = 25,
        wdUnderlineDotDotDashHeavy = 26,
        wdUnderlineWavyHeavy = 27,
        wdUnderlineDashLong = 39,
        wdUnderlineWavyDouble = 43,
        wdUnderlineDashLongHeavy = 55
    }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0,
        wdContentControlText = 1,
        wdContentControlPicture = 2,
        wdContentControlComboBox = 3,
        wdContentControlDropdownList = 4,
        wdContentControlBuildingBlockGallery = 5,
        wdContentControlDate = 6,
        wdContentControlGroup = 7,
        wdContentControlCheckBox = 8,
        wdContentControlRepeatingSection = 9
    }

    public enum WdContentControlAppearance
    {
        wdContentControlBoundingBox = 0,
        wdContentControlTags = 1,
        wdContentControlHidden = 2
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }

    public enum WdUnits
    {
        /// <summary>
        /// Only wdCharacter is named here. Word's WdUnits has many more units, such as words,
        /// sentences and paragraphs, and this stub gives none of them a name.
        /// </summary>
        wdCharacter = 1
    }

    public enum WdSelectionType
    {
        wdSelectionIP = 1,
        wdSelectionNormal = 2
    }

    public enum WdStoryType
    {
        /// <summary>
        /// Word also has wdEndnotesStory, wdCommentsStory and wdTextFrameStory, numbered 3 to 5,
        /// and further story types. This stub leaves all of them out.
        /// </summary>
        wdMainTextStory = 1,
        wdFootnotesStory = 2,
        wdEvenPagesHeaderStory = 6,
        wdPrimaryHeaderStory = 7,
        wdEvenPagesFooterStory = 8,
        wdPrimaryFooterStory = 9,
        wdFirstPageHeaderStory = 10,
        wdFirstPageFooterStory = 11
    }

    public enum WdReplace
    {
        wdReplaceNone = 0,
        wdReplaceOne = 1,
        wdReplaceAll = 2
    }

    public enum WdViewType
    {
        wdOutlineView = 2,
        wdPrintView = 3
    }

    public enum WdExportFormat
    {
        wdExportFormatPDF = 17
    }

    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint = 0
    }

    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyRevisions = 0,
        wdAllowOnlyComments = 1,
        wdAllowOnlyFormFields = 2,
        wdAllowOnlyReading = 3
    }

    public enum WdSaveFormat
    {
        wdFormatXMLDocument = 12,
        wdFormatPDF = 17
    }

    public enum WdSaveOptions
    {
        wdSaveChanges = -1,
        wdDoNotSaveChanges = 0
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }
}
