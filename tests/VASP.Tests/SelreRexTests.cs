/*
 * Tests the screen view-model by building a station screen in memory, serving it through a proxy
 * data service and loading it with LoadScreenAsync. Register values are then pushed through
 * UpdateValues, and each test checks the item view-models, found by name in ImageItems, or the
 * list GetChangedData returns after simulated edits. Several components carry OnGetValue scripts
 * that write into other components when a value arrives. The dispatcher runs work inline, so
 * assertions can follow each awaited push directly. The script-error test registers with the
 * process-wide default messenger and always unregisters in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DataLibrary.DataContext;
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight.Messaging;
using SelreRex.ViewModel;
using TorvoLia.ViewModel.Component;
using Xunit;

namespace VASP.Tests
{
    public class SelreRexTests
    {
        #region Screen set-up (the flow of LocationImageViewModel: LoadScreenAsync, then pushed values)

        /// <summary>
        /// Runs every action synchronously on the calling thread, so anything the view-model hands
        /// to the dispatcher has already run when that call returns, and WaitForCompletion has
        /// nothing left to wait for.
        /// </summary>
        private class ImmediateDispatcher : IDispatcher
        {
            public void Invoke(Action toExecute) => toExecute();
            public Task InvokeAsync(Action toExecute) { toExecute(); return Task.CompletedTask; }
            public Task WaitForCompletion() => Task.CompletedTask;
        }

        // An IDataService that answers the ProcessScreen request with the screen; the screen view-model calls nothing else.
        public class ScreenService : DispatchProxy
        {
            /// <summary>
            /// DispatchProxy.Create builds the proxy itself through a parameterless constructor, so
            /// the screen is assigned afterwards by LoadScreen and must be set before the
            /// view-model sends its request.
            /// </summary>
            public YPStationScreen Screen;

            /// <summary>
            /// Every interface call on the proxy arrives here; any method other than Request
            /// throws, so an unexpected call fails the test at once. The reply pairs the incoming
            /// request message (args[0]) with the screen in an already-completed task.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name != nameof(IDataService.Request))
                    throw new NotSupportedException(targetMethod.Name);
                return Task.FromResult<ServiceMessage>(new ServiceItemResponseMessage<YPStationScreen>((ServiceMessage)args[0], Screen));
            }
        }

        /// <summary>
        /// A null address leaves BaseAddress null, which is how the text labels that only receive
        /// script output are built. Name is always added first, then the extra pairs in the order
        /// given.
        /// </summary>
        private static YPStationComponent Component(string type, string name, string address, params (string Key, string Value)[] properties)
        {
            var component = new YPStationComponent(type, 0) { BaseAddress = address == null ? null : new YPAddress(address) };
            component.AddProperty("Name", name);
            foreach (var property in properties)
                component.AddProperty(property.Key, property.Value);
            return component;
        }

        /// <summary>
        /// The steps run in order: build the screen, attach the components, create the proxy, give
        /// it the screen, then load. Asserting that the load returned true stops a broken set-up
        /// here rather than at a later lookup by name.
        /// </summary>
        private static async Task<YPScreenViewModel> LoadScreen(params YPStationComponent[] components)
        {
            var screen = new YPStationScreen("MainScreen");
            screen.AddProperty("Name", "MainScreen");
            components.ToList().ForEach(screen.AddComponent);
            var service = DispatchProxy.Create<IDataService, ScreenService>();
            ((ScreenService)(object)service).Screen = screen;
            var viewModel = new YPScreenViewModel(service, new ImmediateDispatcher());
            Assert.True(await viewModel.LoadScreenAsync(new ServiceRequestProcessScreen(Guid.NewGuid()), CancellationToken.None));
            return viewModel;
        }

        /// <summary>
        /// Sends one address with a single value as a one-item batch.
        /// </summary>
        private static Task Push(YPScreenViewModel screen, string address, int value)
        {
            return screen.UpdateValues(new List<YPAddressValue> { new YPAddressValue(new YPAddress(address), value) });
        }

        /// <summary>
        /// Single throws when no item, or more than one, has the name; the as-cast gives null for a
        /// wrong view-model type, so a type mismatch shows up as a null reference at the assertion.
        /// </summary>
        private static T Item<T>(YPScreenViewModel screen, string name) where T : class
        {
            return screen.ImageItems.Single(item => item.Name == name) as T;
        }

        #endregion

        [Fact]
        public async Task ScaledMaskedValueShowsAsText()
        {
            var screen = await LoadScreen(Component("YPLabel", "Temperature", "40001001",
                ("MeasuredValue1", "0"), ("MeasuredValue2", "200"), ("EngineeringValue1", "0"), ("EngineeringValue2", "1000"), ("Mask", "###.#")),
                Component("YPLabel", "Fraction", "40001002", ("Mask", "#.##")),
                Component("YPLabel", "HalfScale", "40001003", ("MeasuredValue2", "200"), ("EngineeringValue2", "50.5")));

            // Temperature maps measured 0–200 onto engineering 0–1000, so 111 becomes 111 × 1000 /
            // 200 = 555, and the one-decimal mask with three integer places is expected to show it
            // as 055.5.
            await Push(screen, "40001001", 111);
            // Fraction has no scaling, and its two-decimal mask is expected to show the raw 29 as
            // 0.29.
            await Push(screen, "40001002", 29);
            // 200 is the top of HalfScale's measured range, so it maps to the engineering top,
            // 50.5, shown without a mask.
            await Push(screen, "40001003", 200);

            Assert.Equal("055.5", Item<YPLabelViewModel>(screen, "Temperature").Text);
            Assert.Equal("0.29", Item<YPLabelViewModel>(screen, "Fraction").Text);
            Assert.Equal("50.5", Item<YPLabelViewModel>(screen, "HalfScale").Text);
        }

        [Fact]
        public async Task ScriptReadsEachValueOfAScriptComponent()
        {
            var screen = await LoadScreen(
                Component("YPScript", "Calc", "40008001", ("OnGetValue", "SetPropertyValue('Out', 'text', component:GetValue(2))")),
                Component("YPTextLabel", "Out", null, ("Text", "?")));

            // A multi-value push: the address carries a Values list instead of a single value, and
            // the test expects GetValue(2) in the script to yield 7, the second value sent.
            await screen.UpdateValues(new List<YPAddressValue> { new YPAddressValue(new YPAddress("40008001")) { Values = new List<int> { 5, 7 } } });

            Assert.Equal("7", Item<YPTextLabelViewModel>(screen, "Out").Text);
        }

        [Fact]
        public async Task ScriptsSetAnotherComponentsValueAndAddress()
        {
            var screen = await LoadScreen(
                Component("YPLabel", "Writer", "40009001", ("OnGetValue", "SetComponentValue('Target', 7) SetComponentAddress('State', '40009003')")),
                Component("YPLabel", "Target", "40009002"),
                Component("YPLabel", "Watcher", "40009004", ("OnGetValue", "SetPropertyValue('State', 'text', GetComponentValue('Target', component))")),
                Component("YPTextLabel", "State", null, ("Text", "?")));
            // Watcher receives its value before Writer has run, yet the assertions below expect
            // State to show the 7 that Writer's script sets later and to hold an address, although
            // State was built without one.
            await Push(screen, "40009004", 1);

            await Push(screen, "40009001", 1);

            Assert.Equal("7", Item<YPTextLabelViewModel>(screen, "State").Text);
            Assert.True(Item<YPTextLabelViewModel>(screen, "State").HasAddress);
        }

        [Fact]
        public async Task ALevelKeepsItsMinimumWhenItsMaximumComesLater()
        {
            var screen = await LoadScreen(Component("YPLevelSetPointIndicator", "Level", "40010001", ("Min", "10"), ("Max", "110")));

            // With Min 10 and Max 110, the value 60 gives (60 − 10) / (110 − 10) = 0.5; Min is
            // added before Max, which is the order the test name refers to.
            await Push(screen, "40010001", 60);

            Assert.Equal(0.5, Item<YPLevelSetPointIndicatorViewModel>(screen, "Level").ValuePercent);
        }

        [Fact]
        public async Task AnAnimationWithoutIntervalRuns()
        {
            var animation = Component("YPAnimate", "Blink", "40011001");
            animation.AddReference(new YPColorReference { IsDefault = true, Color = "#FF808080" });
            animation.AddReference(new YPColorReference { Bit = 0, Color = "#FF00FF00" });
            animation.AddReference(new YPColorReference { Bit = 1, Color = "#FFFF0000" });
            var screen = await LoadScreen(animation);
            var viewModel = Item<YPAnimateViewModel>(screen, "Blink");

            // Value 1 sets bit 0. CurrentColor is then sampled every 50 ms, at most 40 times
            // (about two seconds), stopping as soon as two distinct colours have been seen.
            await Push(screen, "40011001", 1);
            var colors = new HashSet<string>();
            for (int i = 0; i < 40 && colors.Count < 2; i++)
            {
                colors.Add(viewModel.CurrentColor);
                await Task.Delay(50);
            }
            viewModel.Dispose();

            Assert.Equal(2, colors.Count);
        }

        [Fact]
        public async Task OnGetValueScriptSetsAnotherComponentsProperty()
        {
            var screen = await LoadScreen(
                Component("YPLabel", "Level", "40002001",
                    ("OnGetValue", "if component:GetValue(0) > 50 then SetPropertyValue('State', 'text', 'High') else SetPropertyValue('State', 'text', 'Low') end")),
                Component("YPTextLabel", "State", null, ("Text", "?")));

            // 80 is above 50, so the script's then-branch writes High; the push of 20 takes the
            // else-branch, which shows the script runs again on each new value.
            await Push(screen, "40002001", 80);
            Assert.Equal("High", Item<YPTextLabelViewModel>(screen, "State").Text);

            await Push(screen, "40002001", 20);
            Assert.Equal("Low", Item<YPTextLabelViewModel>(screen, "State").Text);
        }

        [Fact]
        public async Task ReferenceListPicksTheColourForTheValue()
        {
            var valve = Component("YPValve", "Valve", "40003001");
            valve.AddReference(new YPColorReference { IsDefault = true, Color = "#FF808080" });
            valve.AddReference(new YPColorReference { Bit = 0, Color = "#FF00FF00" });
            valve.AddReference(new YPColorReference { Bit = 1, Color = "#FFFF0000" });
            var screen = await LoadScreen(valve);
            var viewModel = Item<YPValveViewModel>(screen, "Valve");

            // Value 2 is binary 10, so only bit 1 is set and its red reference is chosen; 1 sets
            // bit 0 for green, and 0 sets no bit, leaving the default grey.
            await Push(screen, "40003001", 2);
            Assert.Equal("#FFFF0000", viewModel.CurrentColor);

            await Push(screen, "40003001", 1);
            Assert.Equal("#FF00FF00", viewModel.CurrentColor);

            await Push(screen, "40003001", 0);
            Assert.Equal("#FF808080", viewModel.CurrentColor);
        }

        [Fact]
        public async Task ChangedCheckBoxAndEditBoxComeBackFromGetChangedData()
        {
            var screen = await LoadScreen(
                Component("YPCheckBox", "Pump", "40004001", ("BitNr", "2")),
                Component("YPEdit", "SetPoint", "40005001"),
                Component("YPEdit", "Untouched", "40006001"));
            // Every component gets a value first, so each has a baseline to compare its later
            // state against.
            await Push(screen, "40004001", 1);
            await Push(screen, "40005001", 10);
            await Push(screen, "40006001", 7);

            // Pump's value is 1 (bit 0 set); checking it sets bit 2 as well, so the expected value
            // is 1 | 4 = 5.
            Item<YPCheckBoxViewModel>(screen, "Pump").IsChecked = true;
            Item<YPEditBoxViewModel>(screen, "SetPoint").EditText = "42";
            var changed = screen.GetChangedData();

            // Untouched only received a pushed value and was never edited, so it is left out of
            // the two entries.
            Assert.Equal(2, changed.Count);
            Assert.Equal(5, changed.Single(value => value.Address.Equals("40004001")).GetValue());
            Assert.Equal(42, changed.Single(value => value.Address.Equals("40005001")).GetValue());
        }

        [Fact]
        public async Task EditsAreSentScaledAndAsTyped()
        {
            var screen = await LoadScreen(
                Component("YPEdit", "Scaled", "40012001", ("MeasuredValue2", "200"), ("EngineeringValue2", "1000")),
                Component("YPEdit", "Fraction", "40012002", ("Mask", "#.##")),
                Component("YPRadioButton", "Auto", "40012003", ("BitNr", "0"), ("GroupName", "Mode")),
                Component("YPLabel", "Reader", "40012004", ("OnGetValue", "GetComponentValue('Auto', component)")));
            // A zero baseline goes to each written address, so the values typed below count as
            // changes.
            foreach (var address in new[] { "40012001", "40012002", "40012003" })
                await Push(screen, address, 0);

            Item<YPEditBoxViewModel>(screen, "Scaled").EditText = "500";
            Item<YPEditBoxViewModel>(screen, "Fraction").EditText = "0.29";
            Item<YPRadioButtonViewModel>(screen, "Auto").IsChecked = true;
            await Push(screen, "40012004", 1);
            var changed = screen.GetChangedData();

            // Scaled maps measured 0–200 to engineering 0–1000, so the typed 500 goes back as 500
            // × 200 / 1000 = 100; Fraction's 0.29 under a two-decimal mask goes back as 29, and
            // the checked radio button with BitNr 0 gives 1.
            Assert.Equal(100, changed.Single(value => value.Address.Equals("40012001")).GetValue());
            Assert.Equal(29, changed.Single(value => value.Address.Equals("40012002")).GetValue());
            Assert.Equal(1, changed.Single(value => value.Address.Equals("40012003")).GetValue());
        }

        [Fact]
        public async Task ScriptErrorIsReportedNotThrown()
        {
            var reported = new List<ServiceScriptExceptionEvent>();
            var recipient = new object();
            // The handler keeps only script errors from the Broken component, ignoring events from
            // other tests that share the default messenger; the lock guards the list in case the
            // handler runs on another thread.
            Messenger.Default.Register<ServiceEvent>(recipient, message =>
            {
                if (message is ServiceScriptExceptionEvent script && script.ComponentName == "Broken")
                    lock (reported) reported.Add(script);
            });
            try
            {
                var screen = await LoadScreen(Component("YPLabel", "Broken", "40007001", ("OnGetValue", "component:GetValue('not a number') error('never here')")));

                // The push itself must complete without throwing; the script error is expected to
                // arrive only as one messenger event, with the screen's Name as FormName and a
                // message that mentions GetValue.
                await Push(screen, "40007001", 1);

                var error = Assert.Single(reported);
                Assert.Equal("MainScreen", error.FormName);
                Assert.Contains("GetValue", error.Message);
            }
            finally
            {
                Messenger.Default.Unregister<ServiceEvent>(recipient);
            }
        }
    }
}
