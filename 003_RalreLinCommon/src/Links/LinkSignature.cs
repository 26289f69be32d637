using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using RalreLin.Common.Signatures;

namespace RalreLin.Common.Links;

/// <summary>
/// A signature found in the document: what a link cites. Links of one signature share this
/// object, and with it the signature's content control.
/// </summary>
[XmlInclude(typeof(LinkActSignature))]
[XmlInclude(typeof(LinkJudgmentSignature))]
[XmlInclude(typeof(LinkActProjectSignature))]
public abstract class LinkSignature : DocumentLinkSignature
{
    /// <summary>
    /// Ties the signature to its content control's tag.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public SignatureType Type { get; set; }

    /// <summary>
    /// The cited document's title, as the Lex API gives it.
    /// </summary>
    public string Name { get; set; }

    public bool Incorrect { get; set; }

    public string ErrorMessage { get; set; }

    [XmlIgnore]
    public bool IsAct => Type == SignatureType.Akt;

    [XmlIgnore]
    public bool IsJudgment => Type == SignatureType.Orzeczenie || Type == SignatureType.OrzeczenieMiejscePublikacji;

    /// <summary>
    /// Marks the signature incorrect; its links are then not sent to the Lex API.
    /// </summary>
    public void SetError(string message)
    {
        Incorrect = true;
        ErrorMessage = message;
    }

    /// <summary>
    /// Fills the signature's parts from the named groups of a match of regex.
    /// </summary>
    public abstract void SetPropertiesFromRegexp(Regex regex, Match match);

    /// <summary>
    /// Sets each writable string property of target named like a group of regex to that
    /// group's value, when the group took part in the match.
    /// </summary>
    protected static void SetPropertiesFromRegexp(object target, Regex regex, Match match)
    {
        foreach (var groupName in regex.GetGroupNames())
        {
            var group = match.Groups[groupName];
            var property = target.GetType().GetProperty(groupName, BindingFlags.Public | BindingFlags.Instance);

            if (!group.Success || property == null || !property.CanWrite || property.PropertyType != typeof(string))
            {
                continue;
            }

            property.SetValue(target, group.Value.Trim(), null);
        }
    }
}
