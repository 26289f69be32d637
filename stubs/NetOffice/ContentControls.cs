// Stand-in for Word and the NetOffice wrappers (not served here): content controls (w:sdt).
// A content control wrapper stays bound to its w:sdt element; once the element has left the
// document (deleted, or replaced by InsertXML) its members fail as Word's do, with the COM error
// "The object has been deleted." (0x800A16C1). Deleting one, by ContentControl.Delete or by
// deleting a range that holds it whole, raises ContentControlBeforeDelete first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using W15 = DocumentFormat.OpenXml.Office2013.Word;

namespace NetOffice.WordApi
{
    public class ContentControls : COMObject, IEnumerable<ContentControl>
    {
        private readonly Story _story;
        private readonly List<SdtElement> _items;
        private readonly Range _range;

        internal ContentControls(Story story, List<SdtElement> items, Range range = null)
        {
            _story = story;
            _items = items;
            _range = range;
        }

        internal override object Underlying => this;

        public int Count => _items.Count;

        /// <summary>A content control by its 1-based index or by its ID.</summary>
        public ContentControl this[object index]
        {
            get
            {
                SdtElement item;
                if (index is string id)
                {
                    item = _items.FirstOrDefault(s => new ContentControl(s, _story).IdOf() == id);
                }
                else
                {
                    int i = Convert.ToInt32(index);
                    item = i >= 1 && i <= _items.Count ? _items[i - 1] : null;
                }

                if (item == null)
                {
                    throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735));
                }

                return new ContentControl(item, _story);
            }
        }

        public ContentControl Add()
        {
            return Add(WdContentControlType.wdContentControlRichText, null);
        }

        public ContentControl Add(object type)
        {
            return Add(type, null);
        }

        /// <summary>
        /// Puts the range (by default the collection's range, else the selection) into a new
        /// content control; raises ContentControlAfterAdd.
        /// </summary>
        public ContentControl Add(object type, object range)
        {
            var kind = type == null || type == Type.Missing ? WdContentControlType.wdContentControlRichText : (WdContentControlType)Convert.ToInt32(type);
            Story story;
            int start;
            int end;
            if (range != null && range != Type.Missing)
            {
                (story, start, end) = Range.SpanOfArgument(range);
            }
            else if (_range != null)
            {
                (story, start, end) = (_range.Story, _range.SpanStart, _range.SpanEnd);
            }
            else
            {
                var selection = _story.Document.Window.Selection;
                (story, start, end) = (selection.Story, selection.SpanStart, selection.SpanEnd);
            }

            var properties = new SdtProperties(new SdtId { Val = Markup.NewId() });
            var typeElement = ContentControl.TypeElement(kind);
            if (typeElement != null)
            {
                properties.AppendChild(typeElement);
            }

            var sdt = story.Wrap(start, end, block => block
                ? ((OpenXmlElement)new SdtBlock(properties), (OpenXmlElement)new SdtContentBlock())
                : (new SdtRun(properties), new SdtContentRun()), kind == WdContentControlType.wdContentControlRichText);
            story.Document?.OnContentControlAfterAdd((SdtElement)sdt, story);
            return new ContentControl((SdtElement)sdt, story);
        }

        public IEnumerator<ContentControl> GetEnumerator() => _items.Select(s => new ContentControl(s, _story)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ContentControl : COMObject
    {
        private readonly SdtElement _sdt;
        private readonly Story _story;

        internal ContentControl(SdtElement sdt, Story story)
        {
            _sdt = sdt;
            _story = story;
        }

        internal override object Underlying => _sdt;

        private SdtProperties Properties
        {
            get
            {
                if (!_story.Contains(_sdt))
                {
                    throw new COMException("The object has been deleted.", unchecked((int)0x800A16C1));
                }

                if (_sdt.SdtProperties == null)
                {
                    _sdt.PrependChild(new SdtProperties());
                }

                return _sdt.SdtProperties;
            }
        }

        private void Changed()
        {
            _story.Document?.MarkChanged();
        }

        internal string IdOf()
        {
            var id = _sdt.SdtProperties?.GetFirstChild<SdtId>()?.Val;
            return id == null ? string.Empty : unchecked((uint)id.Value).ToString();
        }

        public Application Application => new Application(_story.Document.Application);

        public string ID
        {
            get
            {
                var properties = Properties;
                if (properties.GetFirstChild<SdtId>() == null)
                {
                    Markup.NewSdtId(_sdt);
                }

                return IdOf();
            }
        }

        public string Tag
        {
            get => Properties.GetFirstChild<Tag>()?.Val?.Value ?? string.Empty;
            set
            {
                var properties = Properties;
                var tag = properties.GetFirstChild<Tag>();
                if (tag == null)
                {
                    tag = new Tag();
                    properties.AppendChild(tag);
                }

                tag.Val = value ?? string.Empty;
                Changed();
            }
        }

        public string Title
        {
            get => Properties.GetFirstChild<SdtAlias>()?.Val?.Value ?? string.Empty;
            set
            {
                var properties = Properties;
                var alias = properties.GetFirstChild<SdtAlias>();
                if (alias == null)
                {
                    alias = new SdtAlias();
                    properties.PrependChild(alias);
                }

                alias.Val = value ?? string.Empty;
                Changed();
            }
        }

        public WdContentControlType Type
        {
            get
            {
                foreach (var child in Properties.ChildElements)
                {
                    switch (child)
                    {
                        case SdtContentText _: return WdContentControlType.wdContentControlText;
                        case SdtContentDate _: return WdContentControlType.wdContentControlDate;
                        case SdtContentComboBox _: return WdContentControlType.wdContentControlComboBox;
                        case SdtContentDropDownList _: return WdContentControlType.wdContentControlDropdownList;
                        case SdtContentPicture _: return WdContentControlType.wdContentControlPicture;
                        case SdtContentDocPartObject _:
                        case SdtContentDocPartList _: return WdContentControlType.wdContentControlBuildingBlockGallery;
                        case SdtContentGroup _: return WdContentControlType.wdContentControlGroup;
                        case W14.SdtContentCheckBox _: return WdContentControlType.wdContentControlCheckBox;
                        case W15.SdtRepeatedSection _: return WdContentControlType.wdContentControlRepeatingSection;
                    }
                }

                return WdContentControlType.wdContentControlRichText;
            }
        }

        internal static OpenXmlElement TypeElement(WdContentControlType type)
        {
            switch (type)
            {
                case WdContentControlType.wdContentControlText: return new SdtContentText();
                case WdContentControlType.wdContentControlDate: return new SdtContentDate();
                case WdContentControlType.wdContentControlComboBox: return new SdtContentComboBox();
                case WdContentControlType.wdContentControlDropdownList: return new SdtContentDropDownList();
                case WdContentControlType.wdContentControlPicture: return new SdtContentPicture();
                case WdContentControlType.wdContentControlBuildingBlockGallery: return new SdtContentDocPartObject();
                case WdContentControlType.wdContentControlGroup: return new SdtContentGroup();
                case WdContentControlType.wdContentControlCheckBox: return new W14.SdtContentCheckBox();
                case WdContentControlType.wdContentControlRepeatingSection: return new W15.SdtRepeatedSection();
                default: return null;
            }
        }

        public WdContentControlAppearance Appearance
        {
            get
            {
                var appearance = Properties.GetFirstChild<W15.Appearance>()?.Val;
                if (appearance == null)
                {
                    return WdContentControlAppearance.wdContentControlBoundingBox;
                }

                switch (appearance.Value)
                {
                    case W15.SdtAppearance.Hidden: return WdContentControlAppearance.wdContentControlHidden;
                    case W15.SdtAppearance.Tags: return WdContentControlAppearance.wdContentControlTags;
                    default: return WdContentControlAppearance.wdContentControlBoundingBox;
                }
            }
            set
            {
                var properties = Properties;
                var appearance = properties.GetFirstChild<W15.Appearance>();
                if (appearance == null)
                {
                    appearance = new W15.Appearance();
                    properties.AppendChild(appearance);
                }

                appearance.Val = value == WdContentControlAppearance.wdContentControlHidden ? W15.SdtAppearance.Hidden
                    : value == WdContentControlAppearance.wdContentControlTags ? W15.SdtAppearance.Tags
                    : W15.SdtAppearance.BoundingBox;
                Changed();
            }
        }

        private LockingValues Lock => Properties.GetFirstChild<W.Lock>()?.Val?.Value ?? LockingValues.Unlocked;

        private void SetLock(bool contents, bool control)
        {
            var properties = Properties;
            properties.GetFirstChild<W.Lock>()?.Remove();
            if (contents || control)
            {
                properties.AppendChild(new W.Lock
                {
                    Val = contents && control ? LockingValues.SdtContentLocked : contents ? LockingValues.ContentLocked : LockingValues.SdtLocked
                });
            }

            Changed();
        }

        public bool LockContents
        {
            get => Lock == LockingValues.ContentLocked || Lock == LockingValues.SdtContentLocked;
            set => SetLock(value, LockContentControl);
        }

        public bool LockContentControl
        {
            get => Lock == LockingValues.SdtLocked || Lock == LockingValues.SdtContentLocked;
            set => SetLock(LockContents, value);
        }

        public bool Temporary
        {
            get => Properties.GetFirstChild<TemporarySdt>() != null;
            set
            {
                var properties = Properties;
                properties.GetFirstChild<TemporarySdt>()?.Remove();
                if (value)
                {
                    properties.AppendChild(new TemporarySdt());
                }

                Changed();
            }
        }

        /// <summary>The content, between the control's start and end.</summary>
        public Range Range
        {
            get
            {
                var _ = Properties;
                var (s, e) = _story.SpanOf(_sdt);
                return new Range(_story, s + 1, e - 1);
            }
        }

        public void Delete()
        {
            Delete(false);
        }

        /// <summary>
        /// Removes the control, keeping its content unless deleteContents; raises
        /// ContentControlBeforeDelete. A control locked against deletion refuses.
        /// </summary>
        public void Delete(object deleteContents)
        {
            var _ = Properties;
            if (LockContentControl)
            {
                throw new COMException("This content control cannot be deleted.", unchecked((int)0x800A17EC));
            }

            _story.Document?.OnContentControlBeforeDelete(_sdt, _story);
            if (!_story.Contains(_sdt))
            {
                return;
            }

            if (deleteContents is bool all && all)
            {
                _story.Remove(_sdt);
            }
            else
            {
                _story.Unwrap(_sdt, Markup.ContentOf(_sdt) ?? _sdt);
            }
        }
    }
}
