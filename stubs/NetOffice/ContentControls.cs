// Stand-in for Word and the NetOffice wrappers (not served here): content controls (w:sdt).
// A content control wrapper is bound to its w:sdt, and through the control's ID to the control
// that InsertXML puts back in its place; once no control of that ID is left, its members fail as
// Word's do, with the COM error "The object has been deleted." (0x800A16C1). Deleting one, by
// ContentControl.Delete or by deleting a range that holds it whole, raises
// ContentControlBeforeDelete first.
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
    /// <summary>
    /// Word's Type property can also be set to change a control's type; this stub has only a
    /// getter.
    /// </summary>
    public class ContentControls : Wrappers<SdtElement, ContentControl>
    {
        private readonly Story _story;

        internal ContentControls(Story story, List<SdtElement> items)
            : base(items, s => new ContentControl(s, story))
        {
            _story = story;
        }

        public int Count => _items.Count;

        public ContentControl this[object index]
        {
            get
            {
                int i = Convert.ToInt32(index);
                if (i < 1 || i > _items.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735));
                }

                return new ContentControl(_items[i - 1], _story);
            }
        }

        /// <summary>Puts the range into a new content control of the type.</summary>
        public ContentControl Add(object type, object range)
        {
            var kind = (WdContentControlType)Convert.ToInt32(type);
            var (story, start, end) = Range.SpanOfArgument(range);

            var properties = new SdtProperties(new SdtId { Val = Markup.NewId() });
            var typeElement = ContentControl.TypeElement(kind);
            if (typeElement != null)
            {
                properties.AppendChild(typeElement);
            }

            var sdt = story.Wrap(start, end, block => block
                ? ((OpenXmlElement)new SdtBlock(properties), (OpenXmlElement)new SdtContentBlock())
                : (new SdtRun(properties), new SdtContentRun()), kind == WdContentControlType.wdContentControlRichText);
            return new ContentControl((SdtElement)sdt, story);
        }

    }

    public class ContentControl : COMObject
    {
        private readonly int? _id;
        private SdtElement _sdt;
        private readonly Story _story;

        internal ContentControl(SdtElement sdt, Story story)
        {
            _sdt = sdt;
            _story = story;
            _id = sdt.SdtProperties?.GetFirstChild<SdtId>()?.Val?.Value;
        }

        /// <summary>
        /// The control's w:sdt: the one it was made for, or, once that left the document (InsertXML
        /// replaced it), the control with the same ID. None: the control was deleted.
        /// </summary>
        private SdtElement Element
        {
            get
            {
                if (!_story.Contains(_sdt))
                {
                    var same = _id == null ? null : _story.Root.Descendants<SdtElement>()
                        .FirstOrDefault(s => s.SdtProperties?.GetFirstChild<SdtId>()?.Val?.Value == _id);
                    _sdt = same ?? throw new COMException("The object has been deleted.", unchecked((int)0x800A16C1));
                }

                return _sdt;
            }
        }

        internal override object Underlying
        {
            get
            {
                try
                {
                    return Element;
                }
                catch (COMException)
                {
                    return _sdt;
                }
            }
        }

        private SdtProperties Properties
        {
            get
            {
                var sdt = Element;
                if (sdt.SdtProperties == null)
                {
                    sdt.PrependChild(new SdtProperties());
                }

                return sdt.SdtProperties;
            }
        }

        private void Changed()
        {
            _story.Document?.MarkChanged();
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

        /// <summary>
        /// In Word, LockContentControl is a public read/write property. Here it is private and
        /// read-only, so a control is locked against deletion only by a lock already in its markup.
        /// </summary>
        private bool LockContentControl => Lock == LockingValues.SdtLocked || Lock == LockingValues.SdtContentLocked;

        /// <summary>The content, between the control's start and end.</summary>
        public Range Range
        {
            get
            {
                var (s, e) = _story.SpanOf(Element);
                return new Range(_story, s + 1, e - 1);
            }
        }

        /// <summary>
        /// Removes the control and keeps its content; raises ContentControlBeforeDelete. A
        /// control locked against deletion refuses.
        /// </summary>
        public void Delete()
        {
            // Word's Delete takes an optional DeleteContents argument that removes the content as
            // well. This stub takes no argument and always keeps the content.
            var sdt = Element;
            if (LockContentControl)
            {
                throw new COMException("This content control cannot be deleted.", unchecked((int)0x800A17EC));
            }

            _story.Document?.OnContentControlBeforeDelete(sdt, _story);
            if (!_story.Contains(sdt))
            {
                return;
            }

            _story.Unwrap(sdt, Markup.ContentOf(sdt) ?? sdt);
        }
    }
}
