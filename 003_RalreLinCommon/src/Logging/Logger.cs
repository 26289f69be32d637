/*
 * Configures log4net once per process and hands out loggers. Setup always adds an Info-level
 * rolling file appender. When a debug.txt file is present in the product folder, it also adds a
 * bad-requests file, a Debug file and two in-memory appenders, exposed as InfoAppender and
 * DebugAppender. Those properties stay null otherwise. All files go in a folder that
 * PrepareLogFolder creates under local application data, falling back to the Personal folder.
 * Messages from every appender except the bad-requests one share one pattern layout.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using static System.Environment;

namespace RalreLin.Common.Logging
{
    public class Logger
    {
        public static MemoryAppender InfoAppender { get; private set; }
        public static MemoryAppender DebugAppender { get; private set; }
        private const string ProductName = "RalreLin";
        private const string RequestsLoggerName = "RequestsLogger";

        /// <summary>
        /// The Configured check makes repeated calls no-ops, so appenders are not added twice.
        /// Configured is set only after every appender is attached.
        /// </summary>
        public static void Setup()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            if (!hierarchy.Configured)
            {
                hierarchy.Root.AddAppender(CreateDefaultAppender());

                // GetPath is only checked here, not created, so debug.txt must already be in that
                // folder.
                if (File.Exists(Path.Combine(GetPath(), "debug.txt")))
                {
                    var log = LogManager.GetLogger(RequestsLoggerName);
                    var requestsLogger = (log4net.Repository.Hierarchy.Logger)log.Logger;
                    requestsLogger.AddAppender(CreateBadRequestsAppender());
                    hierarchy.Root.AddAppender(CreateDebugAppender());

                    InfoAppender = CreateInfoMemoryAppender();
                    hierarchy.Root.AddAppender(InfoAppender);

                    DebugAppender = CreateDebugMemoryAppender();
                    hierarchy.Root.AddAppender(DebugAppender);
                }

                hierarchy.Configured = true;
            }
        }

        [DebuggerStepThrough]
        public static ILog GetLoggerInstance(Type type)
        {
            return LogManager.GetLogger(type);
        }

        public static ILog GetLoggerInstance(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static ILog GetBadRequestsLogger()
        {
            return LogManager.GetLogger(RequestsLoggerName);
        }

        public static string GetPath()
        {
            return Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData), ProductName);
        }

        /// <summary>
        /// Creates the log folder if needed. If creation fails, it returns the Personal folder
        /// instead. Each appender factory calls this on its own.
        /// </summary>
        private static string PrepareLogFolder()
        {
            string path = GetPath();

            if (!Directory.Exists(path))
            {
                try 
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception) 
                {
                    path = Path.Combine(GetFolderPath(SpecialFolder.Personal));
                }
            }

            return path;
        }

        /// <summary>
        /// With StaticLogFileName false, the file name is the folder path plus the formatted
        /// DatePattern. The escaped \g keeps "log" literal instead of reading g as the era
        /// specifier. MinimalLock holds the file lock only during each write.
        /// </summary>
        private static RollingFileAppender CreateBadRequestsAppender()
        {
            var layout = new PatternLayout {ConversionPattern = "[%date][%-5level] - %message%newline"};
            layout.ActivateOptions();

            var appender = new RollingFileAppender
            {
                AppendToFile = true,
                File = PrepareLogFolder() + "\\",
                Layout = layout,
                MaxSizeRollBackups = 10,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "LE_REQUESTS_yyyy.MM.dd.lo\\g",
                StaticLogFileName = false,
                LockingModel = new FileAppender.MinimalLock(),
                Threshold = log4net.Core.Level.Debug
            };

            // Together with the Debug threshold, this range passes Debug through Fatal, so
            // everything sent to the requests logger reaches this file.
            appender.AddFilter(new LevelRangeFilter
            {
                LevelMin = log4net.Core.Level.Debug,
                LevelMax = log4net.Core.Level.Fatal
            });

            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Attached to the root logger, so it receives Debug and higher events from every logger,
        /// into a separate daily file.
        /// </summary>
        private static RollingFileAppender CreateDebugAppender()
        {
            var appender = new RollingFileAppender
            {
                AppendToFile = true,
                File = PrepareLogFolder() + "\\",
                Layout = CreatePatternLayout(),
                MaxSizeRollBackups = 10,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "LE_DEBUG_yyyy.MM.dd.lo\\g",
                StaticLogFileName = false,
                LockingModel = new FileAppender.MinimalLock(),
                Threshold = log4net.Core.Level.Debug
            };

            appender.AddFilter(new LevelRangeFilter
            {
                LevelMin = log4net.Core.Level.Debug,
                LevelMax = log4net.Core.Level.Fatal
            });

            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Always attached. It writes Info and higher to a daily file, so Debug calls from
        /// CallLogger and TimeLogger do not reach it.
        /// </summary>
        private static RollingFileAppender CreateDefaultAppender()
        {
            var appender = new RollingFileAppender
            {
                AppendToFile = true,
                File = PrepareLogFolder() + "\\",
                Layout = CreatePatternLayout(),
                MaxSizeRollBackups = 10,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "LE_yyyy.MM.dd.lo\\g",
                StaticLogFileName = false,
                LockingModel = new FileAppender.MinimalLock(),
                Threshold = log4net.Core.Level.Info
            };

            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// The range from Debug to Debug keeps only Debug-level events in memory. Info and higher
        /// go to InfoAppender.
        /// </summary>
        private static MemoryAppender CreateDebugMemoryAppender()
        {
            var appender = new MemoryAppender { Layout = CreatePatternLayout() };
            appender.AddFilter(new LevelRangeFilter
            {
                LevelMin = log4net.Core.Level.Debug,
                LevelMax = log4net.Core.Level.Debug
            });
            appender.ActivateOptions();
            return appender;
        }

        private static MemoryAppender CreateInfoMemoryAppender()
        {
            var appender = new MemoryAppender
            {
                Layout = CreatePatternLayout(),
                Threshold = log4net.Core.Level.Info
            };
            appender.ActivateOptions();
            return appender;
        }

        private static PatternLayout CreatePatternLayout()
        {
            // WordVersion and WordId are read from log4net context properties. They show values
            // only if some log4net context sets them.
            var layout = new PatternLayout
            {
                ConversionPattern = "%date [WV %property{WordVersion}/PID %property{WordId}/TID %thread] %-5level %logger: %message%newline"
            };

            // log4net components need ActivateOptions after their properties are set for those
            // settings to take effect.
            layout.ActivateOptions();
            return layout;
        }
    }
}
