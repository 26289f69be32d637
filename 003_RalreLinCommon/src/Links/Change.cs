using System;

namespace RalreLin.Common.Links;

/// <summary>
/// A change of a cited document since the links were last checked, e.g. an amended unit.
/// </summary>
public class Change
{
    public DateTime Date { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Set once the user has seen the change; unacknowledged changes mark the link.
    /// </summary>
    public bool Acknowledged { get; set; }

    public override string ToString()
    {
        return $"{Date:dd.MM.yyyy} {Description}";
    }
}
