/*
 * Pairs a link unit type with the list of inflected forms that name it.
 */
using System;
using System.Collections.Generic;

namespace RalreLin.Common.LinkUnits
{
    public class LinkUnit
    {
        public LinkUnitType Type { private set; get; }

        public List<LinkUnitInflection> Inflections { private set; get; }
    }
}
