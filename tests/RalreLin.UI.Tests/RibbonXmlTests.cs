/*
 * Checks the ribbon XML from RibbonFactory against the group types WordRibbon exposes, and
 * RibbonAuthorization against the signed-in state. The first test walks every element of the
 * custom UI and builds an IRibbonControl from its id, or idMso, and its tag. For each callback
 * attribute it asks the factory for a target and checks that target by reflection through
 * HasSignature, Signatures and Groups. Mismatches are gathered as text, so one failing run lists
 * all of them. The second test fakes IAuthenticationContext with a Castle proxy that answers only
 * the Authenticated getter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Castle.DynamicProxy;
using NetOffice.OfficeApi;
using RalreLin.Common.Authentication;
using RalreLin.UI.Ribbon;
using RalreLin.UI.Ribbon.Factory;
using Xunit;

namespace RalreLin.UI.Tests
{
    /// <summary>
    /// The ribbon XML against the WordRibbon's groups, and the authorization that the groups'
    /// attributes ask for.
    /// </summary>
    public class RibbonXmlTests
    {
        /// <summary>
        /// What a target must be for each callback of the ribbon XML: the arguments after the
        /// control, and the result (null for none). Keyed by the callback name the XML gives.
        /// </summary>
        private static readonly Dictionary<string, (Type[] Arguments, Type Result)> Signatures = new Dictionary<string, (Type[], Type)>
        {
            // Arguments leave out the leading IRibbonControl, which HasSignature puts in front:
            // GetItemLabel must therefore be (IRibbonControl, int) returning string.
            ["OnAction"] = (new Type[0], null),
            ["OnDynamicMenuAction"] = (new Type[0], null),
            ["PressedOnAction"] = (new[] { typeof(bool) }, null),
            ["SelectionOnAction"] = (new[] { typeof(string), typeof(int) }, null),
            ["OnTextChanged"] = (new[] { typeof(string) }, null),
            ["OnCommandAction"] = (new Type[0], typeof(bool?)),
            ["OnCommandActionToggle"] = (new[] { typeof(bool) }, typeof(bool?)),
            ["GetLabel"] = (new Type[0], typeof(string)),
            ["GetSuperTip"] = (new Type[0], typeof(string)),
            ["GetText"] = (new Type[0], typeof(string)),
            ["GetContent"] = (new Type[0], typeof(string)),
            ["GetEnabled"] = (new Type[0], typeof(bool)),
            ["GetVisible"] = (new Type[0], typeof(bool)),
            ["GetPressed"] = (new Type[0], typeof(bool)),
            ["GetImage"] = (new Type[0], typeof(Bitmap)),
            ["GetItemCount"] = (new Type[0], typeof(int)),
            ["GetItemImage"] = (new[] { typeof(int) }, typeof(Bitmap)),
            ["GetItemLabel"] = (new[] { typeof(int) }, typeof(string)),
            ["GetItemID"] = (new[] { typeof(int) }, typeof(string)),
        };

        /// <summary>
        /// Attributes with these names are routed through GetActionMethodCallbackTarget. Every
        /// other callback attribute goes to GetCallbackTarget together with its attribute name.
        /// </summary>
        private static readonly string[] ActionAttributes = { "onAction", "onChange" };

        /// <summary>
        /// The types of WordRibbon's groups by the property names that the tags give. WordRibbon
        /// itself holds a WPF field, so its members cannot be read where WPF is missing.
        /// </summary>
        private static readonly Dictionary<string, Type> Groups = new Dictionary<string, Type>
        {
            ["Icons"] = typeof(RibbonIcons),
            ["Document"] = typeof(DocumentGroup),
            ["EditorialUnits"] = typeof(EditorialUnitsGroup),
            ["Links"] = typeof(LinksGroup),
            ["Others"] = typeof(OthersGroup),
            ["SipLex"] = typeof(SipLexGroup),
            ["DocumentDate"] = typeof(DocumentDateGroup),
            ["App"] = typeof(AppGroup),
            ["Test"] = typeof(TestRibbonGroup),
        };

        [Fact]
        public void EveryControlOfTheRibbonXmlNamesAGroupMemberWithItsCallbacksSignature()
        {
            var factory = new RibbonFactory(new RibbonRoutingTests.FakeWordRibbon());
            var customUi = XDocument.Parse(factory.GetCustomUi("Microsoft.Word.Document"));
            var faults = new List<string>();
            var routed = 0;

            foreach (var element in customUi.Root.Descendants())
            {
                var control = new IRibbonControl(
                    (string)element.Attribute("id") ?? (string)element.Attribute("idMso"), (string)element.Attribute("tag"), null);

                // Only attributes whose value is a key of Signatures are checked; id, label, and
                // callback names missing from the table pass unexamined.
                foreach (var attribute in element.Attributes().Where(a => Signatures.ContainsKey(a.Value)))
                {
                    var name = attribute.Name.LocalName;
                    var target = ActionAttributes.Contains(name)
                        ? factory.GetActionMethodCallbackTarget(control)
                        : factory.GetCallbackTarget(control, name);
                    // Without an own member the enabled state is the ribbon's and a control is
                    // visible.
                    if (target == null && (name == "getEnabled" || name == "getVisible"))
                    {
                        // Skipped attributes are not counted in routed.
                        continue;
                    }

                    // Failing attributes are counted too. The lower bound below therefore catches
                    // a loop that checks almost nothing, for instance when attribute values stop
                    // matching the table.
                    routed++;
                    if (target == null || !HasSignature(target, Signatures[attribute.Value]))
                    {
                        // Each fault records the control id, the attribute name and value, and the
                        // tag, so the failing control can be located in the XML.
                        faults.Add($"{control.Id} {name}={attribute.Value} -> {control.Tag}");
                    }
                }
            }

            Assert.Empty(faults);
            Assert.True(routed > 40);
        }

        private static bool HasSignature(CallbackTarget target, (Type[] Arguments, Type Result) signature)
        {
            // The target's ViewModel must name one of the Groups entries. A null or unknown name
            // fails, as if there were no target.
            if (target.ViewModel == null || !Groups.TryGetValue(target.ViewModel, out var ownerType))
            {
                return false;
            }

            var property = ownerType.GetProperty(target.Method);
            if (property != null)
            {
                // A property fits only a callback with no extra arguments whose result is exactly
                // the property type: GetLabel needs a string property. Void callbacks never match
                // a property, because their Result is null.
                return signature.Arguments.Length == 0 && signature.Result == property.PropertyType;
            }

            var method = ownerType.GetMethod(target.Method);
            // Parameters must be IRibbonControl followed by the table's arguments, in order:
            // SelectionOnAction needs (IRibbonControl, string, int) returning void, since a null
            // Result stands for void.
            return method != null
                   && method.GetParameters().Select(p => p.ParameterType)
                       .SequenceEqual(new[] { typeof(IRibbonControl) }.Concat(signature.Arguments))
                   && method.ReturnType == (signature.Result ?? typeof(void));
        }

        /// <summary>
        /// A control with no target; the attributes of a target's method are read through
        /// WordRibbon, which does not load where WPF is missing.
        /// </summary>
        [Theory]
        [InlineData(null, false, false)]
        [InlineData(null, true, true)]
        public void RibbonAuthorizationLetsThroughSignedInUsers(string tag, bool authenticated, bool allowed)
        {
            var factory = new RibbonFactory(new RibbonRoutingTests.FakeWordRibbon());
            // A proxy without a target has no real implementation behind it. ReturnsInterceptor
            // supplies every return value, and only Authenticated gets the test's value.
            var authentication = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IAuthenticationContext>(
                new ReturnsInterceptor("get_Authenticated", authenticated));

            // Both cases use a null tag, so the control has no target. The outcome then depends on
            // the authentication state alone: signed out is refused, signed in is allowed.
            var canExecute = new RibbonAuthorization(factory, authentication).CanExecute(new IRibbonControl("button", tag, null));

            Assert.Equal(allowed, canExecute);
        }

        private class ReturnsInterceptor : IInterceptor
        {
            private readonly string _method;
            private readonly object _value;

            public ReturnsInterceptor(string method, object value)
            {
                _method = method;
                _value = value;
            }

            public void Intercept(IInvocation invocation)
            {
                // Every other member of the proxy gets null as its return value.
                invocation.ReturnValue = invocation.Method.Name == _method ? _value : null;
            }
        }
    }
}
