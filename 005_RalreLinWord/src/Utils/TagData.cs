/*
 * Parses and builds content control tag strings made of the prefix, a two-letter type code, an
 * underscore, and data made of key=value pairs joined by ampersands. TryParse matches the tag,
 * resolves the type code against ContentControlType descriptions and fills a dictionary that the
 * indexer reads and writes. ToString writes the same form back.
 */
using RalreLin.Common.Extensions;
using RalreLin.Word.Enums;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using RalreLin.Word.Keys;

namespace RalreLin.Word.Utils
{
    public class TagData
    {
        #region Private fields

        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

        /// <summary>
        /// Neither pattern is anchored, so the prefix may occur anywhere in the tag. Matching that
        /// runs longer than one second throws, which TryParse turns into false.
        /// </summary>
        private static readonly Regex TagRegex = new Regex($"{SharedKeys.Prefix}(?<type>[A-Z]{{2}})_(?<data>.{{1,}})", RegexOptions.Compiled, TimeSpan.FromSeconds(1));
        private static readonly Regex DataRegex = new Regex($"(?<key>[A-Za-z]{{1,}})=(?<value>[^&]{{1,}})", RegexOptions.None, TimeSpan.FromSeconds(1));

        #endregion

        #region Public fields

        public ContentControlType Type { get; set; }

        public string this[string key]
        {
            // Missing keys read as null; assigning null removes the key, and any other value adds
            // or replaces it.
            get => _data.ContainsKey(key) ? _data[key]: null;

            set
            {
                if (!_data.ContainsKey(key) && value != null)
                    _data.Add(key, value);
                else
                {
                    if (value != null)
                        _data[key] = value;
                    else
                        _data.Remove(key);
                }
            }
        }

        #endregion

        #region Public method

        public static string GetTagNamePrefix(ContentControlType type)
        {
            return $"{SharedKeys.Prefix}{type.GetDescription()}_";
        }

        public static bool TryParse(string tag, out TagData tagData)
        {
            try
            {
                tagData = new TagData();
                tagData.ExtractBasicInfo(tag);
                return true;
            }
            catch (Exception)
            {
                tagData = null;
                return false;
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // For data I=5 and L=2 this gives the type's prefix followed by I=5&L=2, in dictionary
            // order.
            stringBuilder.Append(GetTagNamePrefix(Type));

            foreach (var item in _data)
            {
                stringBuilder.Append(item.Key).Append("=").Append(item.Value).Append("&");
            }
            // Drops the trailing ampersand; with no data the result is only the prefix.
            if (_data.Count > 0)
                stringBuilder.Remove(stringBuilder.Length - 1, 1);

            return stringBuilder.ToString();
        }

        public void AddUid()
        {
            var uid = Guid.NewGuid();
            var bytes = uid.ToByteArray();
            // Sixteen GUID bytes give 24 Base64 characters ending in ==, which the value pattern
            // accepts because it excludes only &.
            this[TagDataKeys.Uid] = Convert.ToBase64String(bytes);
        }

        #endregion

        #region Private methods

        private void ExtractBasicInfo(string tag)
        {
            var match = TagRegex.Match(tag);
            var groups = match.Groups;

            if (groups.Count != 3)
                throw new ArgumentException("Invalid tag.", nameof(tag));

            ContentControlType? type = null;
            // The last enum value whose description equals the code wins; if none matches, the
            // method throws.
            foreach (ContentControlType? item in Enum.GetValues(typeof(ContentControlType)))
            {
                if (item == null || item.GetDescription() != groups["type"].Value)
                    continue;
                type = item;
            }

            if (type == null)
                throw new ArgumentException("Malformed tag.", nameof(tag));

            Type = type.Value;
            ExtractData(groups["data"].Value);
        }

        private void ExtractData(string tagData)
        {
            var matches = DataRegex.Matches(tagData);

            // Data with no key=value pair is kept whole under the Data key, so abc is stored as
            // D=abc.
            if (matches.Count == 0)
                _data.Add(TagDataKeys.Data, tagData);

            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                var groups = match.Groups;
                // On duplicate keys the first occurrence wins: I=5&I=7 keeps 5.
                if (!_data.ContainsKey(groups["key"].Value))
                    _data.Add(groups["key"].Value, groups["value"].Value);
            }
        }

        #endregion
    }
}
