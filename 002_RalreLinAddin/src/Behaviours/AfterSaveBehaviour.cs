/*
 * Marker base for behaviours that RalreLin resolves while Global.InjectDocumentWrapper is on.
 */
using RalreLin.Word;

namespace RalreLin.Addin.Behaviours
{
    abstract class AfterSaveBehaviour : Behaviour
    {        
    }
}
