/*
 * Turns a number into the label of an editorial unit. GenerateUnit first checks that the number is
 * between 1 and 3999. It then picks a conversion by NumberingType: None returns Format as it is,
 * Arabic gives decimal digits, Roman gives a numeral, and any other type gives letters,
 * upper-cased for UpperLetters. The converted text is put into Format with string.Format. Style is
 * only stored and plays no part in generating the label.
 */
using System;
using System.Collections.Generic;

namespace RalreLin.Common.EditorialUnits;

public class EditorialUnit
{
    /// <summary>
    /// Inclusive upper bound, checked in GenerateUnit and again in the Roman conversion.
    /// </summary>
    private const int MaxNumber = 3999;

    public string Id { get; private set; }

    public string Name { get; private set; }

    public string Format { get; private set; }

    public NumberingType NumberingType { get; private set; }

    public Style Style { get; private set; }

    /// <summary>
    /// Nothing is validated here. A null Format is returned as null for None and makes
    /// string.Format throw for the other types.
    /// </summary>
    public EditorialUnit(string id, string name, string format, NumberingType numberingType, Style style = null)
    {
        Id = id;
        Name = name;
        Format = format;
        NumberingType = numberingType;
        Style = style;
    }

    public string GenerateUnit(int number)
    {
        if (number < 1)
        {
            throw new ArgumentException("Value greater than 0 is required.", nameof(number));
        }
        if (number > MaxNumber)
        {
            throw new ArgumentException("Value lesser than 4000 is required.", nameof(number));
        }

        // With no numbering, Format comes back untouched and any placeholder in it stays literal.
        // The range check above still applies.
        if (NumberingType == NumberingType.None)
        {
            return Format;
        }

        string numberString;
        if (NumberingType == NumberingType.Arabic)
        {
            numberString = ConvertIntegerToArabic(number);
        }
        else if (NumberingType == NumberingType.Roman)
        {
            numberString = ConvertIntegerToRoman(number);
        }
        else
        {
            numberString = ConvertIntegerToLetters(number);
            if (NumberingType == NumberingType.UpperLetters)
            {
                numberString = numberString.ToUpper();
            }
        }

        // Format needs a {0} placeholder, and malformed braces throw FormatException. For example,
        // "Art. {0}." with Roman numbering and 4 gives "Art. IV.".
        return string.Format(Format, numberString);
    }

    private static string ConvertIntegerToArabic(int number)
    {
        return number.ToString();
    }

    /// <summary>
    /// Bijective base 26 in lowercase, like spreadsheet column names. Each pass turns
    /// (dividend-1)%26 into a letter counted from 'a' and strips that digit. For 28: modulo 1 gives
    /// 'b' and dividend becomes 1; modulo 0 then gives 'a', so the result is "ab". 26 gives "z" and
    /// 27 gives "aa".
    /// </summary>
    private static string ConvertIntegerToLetters(int number)
    {
        int dividend = number;
        string columnName = string.Empty;
        while (dividend > 0)
        {
            int modulo = (dividend - 1) % 26;
            columnName = Convert.ToChar(97 + modulo) + columnName;
            dividend = (dividend - modulo) / 26;
        }

        return columnName;
    }

    private static string ConvertIntegerToRoman(int number)
    {
        // Keys must stay ordered from largest to smallest value, subtractive pairs included,
        // because the loop takes the first key that fits. The map is rebuilt on every recursive
        // call.
        Dictionary<string, int> romanMap = new Dictionary<string, int>
        {
            { "M", 1000 },
            { "CM", 900 },
            { "D", 500 },
            { "CD", 400 },
            { "C", 100 },
            { "XC", 90 },
            { "L", 50 },
            { "XL", 40 },
            { "X", 10 },
            { "IX", 9 },
            { "V", 5 },
            { "IV", 4 },
            { "I", 1 }
        };
        if (number < 0 || number > MaxNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(number));
        }

        // Zero ends the recursion with an empty suffix.
        if (number < 1) return string.Empty;

        foreach (string romanChar in romanMap.Keys)
        {
            if (number >= romanMap[romanChar])
            {
                // Greedy recursion takes the largest symbol that fits and converts the rest. 1994
                // gives M, then CM for 994, XC for 94 and IV for 4: MCMXCIV.
                return romanChar + ConvertIntegerToRoman(number - romanMap[romanChar]);
            }
        }

        throw new ArgumentOutOfRangeException(nameof(number));
    }
}
