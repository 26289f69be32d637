/*
 * Checks how RibbonFactory dispatches Word's ribbon callbacks to the members named in a control's
 * tag, and how the protection interceptor blocks a group's callbacks while the document is
 * reported protected. FakeWordRibbon supplies the "Group" target and raises PropertyChanged, and
 * FakeGroup records each call in Calls. The protection test builds its own container with the
 * interceptor and answers DocumentProtectedMessage through the MVVM Light default messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using NetOffice.OfficeApi;
using RalreLin.Common.Extensions;
using RalreLin.UI.Interceptors;
using RalreLin.UI.Messages;
using RalreLin.UI.Ribbon;
using RalreLin.UI.Ribbon.Factory;
using RalreLin.UI.Utils;
using Xunit;
using WordApplication = NetOffice.WordApi.Application;

namespace RalreLin.UI.Tests
{
    /// <summary>
    /// The ribbon factory answers Word's callbacks by calling the members the control's tag names;
    /// the groups' callbacks run behind the protection check.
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
            // The tag is split on semicolons. Its unnamed first entry, Group.OnSelect, is the
            // target reached by SelectionOnAction, while named entries such as
            // getItemCount=Group.Count bind a callback to a member, here a property. "Group" names
            // the ribbon's Group property.
            var gallery = new IRibbonControl("gallery", "Group.OnSelect;getItemCount=Group.Count;getLabel=Group.GetLabel", null);

            factory.SelectionOnAction(gallery, "item2", 2);
            // PropertyChanged is raised with a null name between the calls, and the assertions
            // below must still hold after it.
            ribbon.RaiseRefresh();

            Assert.Equal("gallery item2 2", ribbon.Group.Calls.Single());
            Assert.Equal(7, factory.GetItemCount(gallery));
            Assert.Equal("label of gallery", factory.GetLabel(gallery));
            // The tag has no getEnabled entry, and the result matches FakeWordRibbon.GetEnabled,
            // which returns false. GetVisible has no target at all and must answer true.
            Assert.False(factory.GetEnabled(gallery));
            Assert.True(factory.GetVisible(gallery));
        }

        /// <summary>
        /// A group's callback runs behind the protection interceptor, as IoC registers the groups;
        /// the ribbon answers DocumentProtectedMessage with the document's protection.
        /// </summary>
        [Fact]
        public void ProtectedDocumentRefusesTheCallbacksOfItsWindow()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<DocumentProtectedInvoker>().As<IDocumentProtectedInvoker>().SingleInstance();
            builder.RegisterType<DocumentsProtectionInterceptor>().AsSelf();
            // FakeGroup is intercepted as a class, and OnAction is virtual, the member through
            // which both actions in this test pass.
            builder.RegisterType<FakeGroup>().AsSelf().SingleInstance().InterceptedClassBy(typeof(DocumentsProtectionInterceptor));
            var container = builder.Build();
            var group = container.Resolve<FakeGroup>();
            // The window comes from a new Word application started through NetOffice, and it is
            // handed to each control.
            var window = new WordApplication { Visible = true }.Documents.Add().ActiveWindow;
            var isProtected = true;
            var refused = false;
            // The handler answers every DocumentProtectedMessage with the current value of
            // isProtected, so flipping that local changes the answer for later calls.
            Messenger.Default.Register<DocumentProtectedMessage>(this, m => m.IsProtected = isProtected);
            try
            {
                group.OnAction(new IRibbonControl("protected", "Group.OnAction", window));
                // While the document is reported protected, Invoke must run the second delegate,
                // which sets refused, instead of adding "invoked".
                container.Resolve<IDocumentProtectedInvoker>().Invoke(() => group.Calls.Add("invoked"), () => refused = true);
                isProtected = false;
                group.OnAction(new IRibbonControl("unprotected", "Group.OnAction", window));
            }
            finally
            {
                // The handler is unregistered in finally because it sits on the shared default
                // messenger.
                Messenger.Default.Unregister<DocumentProtectedMessage>(this);
            }

            // Only "unprotected" is recorded: the call made while the document was protected and
            // the invoked action were both kept out of Calls.
            Assert.Equal(new[] { "unprotected" }, group.Calls);
            Assert.True(refused);
        }

        /// <summary>
        /// FakeGroup records OnSelect as "control id, item id, index" and OnAction as the control's
        /// id, and it answers Count with 7 and GetLabel with "label of " followed by the control's
        /// id.
        /// </summary>
        public class FakeGroup
        {
            public List<string> Calls { get; } = new List<string>();
            public int Count => 7;
            public void OnSelect(IRibbonControl control, string id, int index) => Calls.Add($"{control.Id} {id} {index}");
            public virtual void OnAction(IRibbonControl control) => Calls.Add(control.Id);
            public string GetLabel(IRibbonControl control) => "label of " + control.Id;
        }

        /// <summary>
        /// FakeWordRibbon answers GetEnabled with false for every control, and RaiseRefresh signals
        /// a change of all its properties.
        /// </summary>
        internal class FakeWordRibbon : IWordRibbon
        {
            public FakeGroup Group { get; } = new FakeGroup();
            public event PropertyChangedEventHandler PropertyChanged;
            public bool GetEnabled(IRibbonControl control) => false;
            public void RaiseRefresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

    }
}
