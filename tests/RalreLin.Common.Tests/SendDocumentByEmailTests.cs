using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using RalreLin.Common.Links;
using RalreLin.Common.Logic.SendDocumentByEmail;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// Sending an act by e-mail, as the container joins it, against the Lex API stand-in. Mono has
    /// no Simple MAPI mail client, so the call fails there after the file is prepared.
    /// </summary>
    public class SendDocumentByEmailTests
    {
        /// <summary>
        /// The temporary folder is removed once the call returns, so the files in it are read when
        /// the logic logs the mail client's error, before the removal.
        /// </summary>
        private sealed class PreparedFiles : AppenderSkeleton
        {
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

            protected override void Append(LoggingEvent loggingEvent)
            {
                var folder = Path.Combine(Path.GetTempPath(), "RalreLin");
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    Files[Path.GetFileName(file)] = File.ReadAllBytes(file);
                }
            }
        }

        [Fact]
        public void TheActIsPreparedAsPdfAndTheMissingMailClientIsReported()
        {
            var link = new Link
            {
                Nro = "17100001",
                Version = 2,
                Signature = new LinkActSignature { Publisher = "Dz.U.", Year = "2020", Position = "1740" }
            };
            var prepared = new PreparedFiles();
            var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(typeof(SendDocumentByEmailLogic)).Logger;
            logger.AddAppender(prepared);
            logger.Repository.Configured = true;

            try
            {
                using (var lex = new LexStandIn())
                {
                    var result = lex.Resolve<ISendDocumentByEmailLogic>().SendDocumentByEmail(link, ConvertFileType.Pdf);

                    Assert.Equal(NativeMethods.MapiEFailure, result);
                    Assert.Contains("(Art. 5a. Organ prowadzacy rejestr", Encoding.ASCII.GetString(prepared.Files["Dz.U.2020.1740.pdf"]));
                }
            }
            finally
            {
                logger.RemoveAppender(prepared);
            }
        }
    }
}
