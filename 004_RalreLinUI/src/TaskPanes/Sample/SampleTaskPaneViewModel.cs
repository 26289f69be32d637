/*
 * Backs the developer console with debug and info log text, a command that clears the log
 * appenders, and two switches persisted in user settings. Flipping a switch saves the setting and
 * then rebuilds the service registrations, choosing LexApiService or MockedLexApiService from the
 * saved flag. Log clearing goes through one static lock shared by every instance.
 */
namespace RalreLin.UI.TaskPanes.Sample
{
    using Common.Logging;
    using Common.Properties;
    using Autofac; using Autofac.Builder;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using log4net.Core;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Utils;
    using Word;
    using Timer = System.Timers.Timer;
    using Common.Services;
    using log4net.Appender;

    /// <summary>
    /// The debugger steps over this class's members instead of stopping in them.
    /// </summary>
    [DebuggerStepThrough]
    public class SampleTaskPaneViewModel : TaskPaneViewModelBase, ISampleTaskPaneViewModel
    {
        public SampleTaskPaneViewModel(IAuthenticatedInvoker authenticatedInvoker) : base(authenticatedInvoker)
        {
            ClearLogCommand = new RelayCommand(ClearLog);
            // The fields are seeded straight from settings, bypassing the setters, so construction
            // neither saves settings nor touches registrations.
            _borgEnabled = Settings.Default.BorgEnabled;
            _lexApiEnabled = Settings.Default.LexApiEnabled;
        }

        private static readonly Timer Timer;
        /// <summary>
        /// Static, so log clearing is serialized across all instances of the view model.
        /// </summary>
        private static object lockObj = new object();
        private static string _currentDebugText;
        private static string _currentInfoText;
        private string _debugText;
        private string _infoText;
        private bool _borgEnabled;
        private bool _lexApiEnabled;

        public string DebugText
        {
            get => _debugText;
            set
            {
                _debugText = value;
                RaisePropertyChanged(() => DebugText);
            }
        }

        public string InfoText
        {
            get => _infoText;
            set
            {
                _infoText = value;
                RaisePropertyChanged(() => InfoText);
            }
        }

        public bool BorgEnabled
        {
            get => _borgEnabled;
            set
            {
                _borgEnabled = value;
                // The setting is assigned before UpdateAutoFacImplementations runs, because that
                // method re-reads both flags from Settings.Default into the fields.
                Settings.Default.BorgEnabled = value;
                Settings.Default.Save();
                UpdateAutoFacImplementations();
                RaisePropertyChanged(() => BorgEnabled);
            }
        }

        public bool LexApiEnabled
        {
            get => _lexApiEnabled;
            set
            {
                _lexApiEnabled = value;
                Settings.Default.LexApiEnabled = value;
                Settings.Default.Save();
                UpdateAutoFacImplementations();
                RaisePropertyChanged(() => LexApiEnabled);
            }
        }
        /// <summary>
        /// Reverses the appender's events so the newest comes first and formats each one with the
        /// appender's layout on its own line. It then breaks the line after a closing bracket that
        /// comes before a level name, so "[5] WARN x" becomes "[5]" followed by "WARN x" on the
        /// next line. A null appender yields a hint message instead.
        /// </summary>
        private static string FormatErrors(MemoryAppender appender)
        {
            if (appender == null)
            {
                return "No appender found. Did you forget about debug.txt file?";
            }

            using (var stringWriter = new StringWriter())
            {
                foreach (var loggingEvent in appender.GetEvents().Reverse())
                {
                    appender.Layout.Format(stringWriter, loggingEvent);
                    stringWriter.WriteLine();
                }

                stringWriter.GetStringBuilder().Replace("] DEBUG", "]" + Environment.NewLine + "DEBUG");
                stringWriter.GetStringBuilder().Replace("] INFO", "]" + Environment.NewLine + "INFO");
                stringWriter.GetStringBuilder().Replace("] WARN", "]" + Environment.NewLine + "WARN");
                stringWriter.GetStringBuilder().Replace("] ERROR", "]" + Environment.NewLine + "ERROR");
                return stringWriter.ToString();
            }
        }

        public RelayCommand ClearLogCommand { get; private set; }

        private void ClearLog()
        {
            lock (lockObj)
            {
                // The null-conditional call skips any appender that is missing.
                Common.Logging.Logger.DebugAppender?.Clear();
                Common.Logging.Logger.InfoAppender?.Clear();
                // Assigns InfoText first, then DebugText, and each raises its own change
                // notification.
                DebugText = InfoText = string.Empty;
            }
        }

        private void UpdateAutoFacImplementations()
        {
            // Reloads both flags from settings so the fields match what was saved.
            _borgEnabled = Settings.Default.BorgEnabled;
            _lexApiEnabled = Settings.Default.LexApiEnabled;
            var builder = new ContainerBuilder();
            // When the flag is on, LexApiService is registered for all of its interfaces;
            // otherwise MockedLexApiService takes its place.
            if (_lexApiEnabled)
            {
                builder
                    .RegisterType<LexApiService>()
                    .AsImplementedInterfaces();
            }
            else
            {
                builder
                    .RegisterType<MockedLexApiService>()
                    .AsImplementedInterfaces();
            }
        }
    }
}
