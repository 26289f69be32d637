/*
 * Sets the JSON resource path before loading the elements. GetUnit returns the first unit whose Id
 * equals id exactly, or null if none does.
 */
using RalreLin.Common.Helpers;
using System.Linq;

namespace RalreLin.Common.EditorialUnits;

public sealed class EditorialUnits : JsonElementsContainer<EditorialUnit>
{
    public EditorialUnits()
    {
        JsonResourcePath = "RalreLin.Common.EditorialUnits.EditorialUnits.json";
        LoadElements();
    }

    public EditorialUnit GetUnit(string id)
    {
        return ListElements.FirstOrDefault(u => u.Id == id);
    }
}
