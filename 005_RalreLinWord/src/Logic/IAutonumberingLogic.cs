/*
 * Declares autonumbering steps. CreateNumberingStructure turns a WordProcessingDocumentWrapper
 * into a list of AutonumberingTreeNode, and UpdateAutonumberedControls takes such a list. The
 * update and refresh calls take NetOffice content controls, and InsertEditorialUnit adds an
 * EditorialUnit.
 */
using System.Collections.Generic;
using RalreLin.Common.EditorialUnits;
using RalreLin.Word.Logic.Data;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    public interface IAutonumberingLogic : IRalreLinLogic
    {
        void UpdateAutonumbering(bool afterInsert = false, NetOffice.WordApi.ContentControl insertedContentControl = null);
        List<AutonumberingTreeNode> CreateNumberingStructure(WordProcessingDocumentWrapper document, bool updateAfterInsert = false);
        void UpdateAutonumberedControls(List<AutonumberingTreeNode> items);
        void RefreshAutonumberingAfterControlsDeleted(NetOffice.WordApi.ContentControl contentControl);
        void InsertEditorialUnit(EditorialUnit unit);
    }
}
