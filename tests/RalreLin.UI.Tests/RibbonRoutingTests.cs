using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NetOffice.OfficeApi;
using RalreLin.UI.Ribbon;
using RalreLin.UI.Ribbon.Factory;
using Xunit;

namespace RalreLin.UI.Tests
{
    /// <summary>
    /// The ribbon factory answers Word's callbacks by calling the members the control's tag names.
    /// </summary>
    public class RibbonRoutingTests
    {
        [Fact]
        public void CallbacksReachTheTargetsNamedByTheTag()
        {
            var ribbon = new FakeWordRibbon();
            var factory = new RibbonFactory(ribbon);
            var ribbonUi = new IRibbonUI();
            factory.Ribbon_Load(ribbonUi);
            var gallery = new IRibbonControl("gallery", "Group.OnSelect;getItemCount=Group.Count;getLabel=Group.GetLabel", null);

            factory.SelectionOnAction(gallery, "item2", 2);
            ribbon.RaiseRefresh();

            Assert.Equal("gallery item2 2", ribbon.Group.Calls.Single());
            Assert.Equal(7, factory.GetItemCount(gallery));
            Assert.Equal("label of gallery", factory.GetLabel(gallery));
            Assert.False(factory.GetEnabled(gallery));
            Assert.True(factory.GetVisible(gallery));
        }

        public class FakeGroup
        {
            public List<string> Calls { get; } = new List<string>();
            public int Count => 7;
            public void OnSelect(IRibbonControl control, string id, int index) => Calls.Add($"{control.Id} {id} {index}");
            public string GetLabel(IRibbonControl control) => "label of " + control.Id;
        }

        internal class FakeWordRibbon : IWordRibbon
        {
            public FakeGroup Group { get; } = new FakeGroup();
            public event PropertyChangedEventHandler PropertyChanged;
            public bool GetEnabled(IRibbonControl control) => false;
            public void RaiseRefresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

    }
}
