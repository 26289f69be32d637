/*
 * Supplies the decoration for TextDecorateBehaviorBase: each matched piece of text becomes a bold
 * run at font size 12.
 */
using System.Windows.Documents;

namespace RalreLin.UI.Behaviors
{
    internal class BoldTextDecorateBehavior : TextDecorateBehaviorBase
    {
        protected override Inline GetDecorated(string text)
        {
            return new Bold(new Run(text))
            {
                FontSize = 12
            };
        }
    }
}
