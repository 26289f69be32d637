/*
 * Messenger payload naming the view type to open, plus an optional argument. The template view
 * model sends it for the fill-template view.
 */
using System;

namespace RalreLin.UI.Messages
{
    public class OpenWindowMessage
    {
        public Type ViewType { get; set; }
        public object Argument { get; set; }
    }
}
