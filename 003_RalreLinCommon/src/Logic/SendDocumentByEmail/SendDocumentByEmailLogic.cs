/*
 * Turns each send request into one attachment path and passes it to Send, which builds a Simple
 * MAPI message in unmanaged memory and calls MAPISendMail. A Lex document or a zip archive is
 * first written into a new folder under the temp path, and a finally block deletes that folder
 * once Send returns; a file already on disk is attached where it is. Send returns the MAPI code
 * unchanged, logs codes above 1, and turns a missing MAPI library into code 2. A missing input
 * file or directory throws before any folder is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using log4net;

namespace RalreLin.Common.Logic.SendDocumentByEmail
{
    /// <summary>
    /// Sends through Simple MAPI (MAPISendMail): the mail client opens its compose window with
    /// the attachments, and the call returns once the user has sent or closed it. Call it from an
    /// STA thread. Files made for the message live in a temporary folder removed afterwards.
    /// </summary>
    public class SendDocumentByEmailLogic : ISendDocumentByEmailLogic
    {
        private static readonly ILog Logger = Logging.Logger.GetLoggerInstance(typeof(SendDocumentByEmailLogic));

        /// <summary>
        /// Set by the constructor and used only by SendDocumentByEmail to fetch the document's
        /// bytes.
        /// </summary>
        private readonly ILexApiService _lexApiService;

        public SendDocumentByEmailLogic(ILexApiService lexApiService)
        {
            _lexApiService = lexApiService;
        }

        public int SendDocumentByEmail(Link link, ConvertFileType fileType)
        {
            // Pdf fetches the PDF; any other value, Docx included, fetches the DOCX.
            var file = fileType == ConvertFileType.Pdf ? _lexApiService.GetPdfFile(link) : _lexApiService.GetDocxFile(link);
            // A null file, null data or zero bytes all count as not found; the exception's file
            // name is null when the file itself is null.
            if (file?.Data == null || file.Data.Length == 0)
            {
                throw new FileNotFoundException(Resources.SendingEmail_Error_DocumentNotFound, file?.Name);
            }

            // The bytes go to disk because Simple MAPI attaches a file by its path, not by its
            // content.
            var folder = CreateTemporaryFolder();
            try
            {
                // The attachment keeps the name the Lex API gave the file, and the per-call folder
                // keeps it apart from other sends.
                var path = Path.Combine(folder, file.Name);
                System.IO.File.WriteAllBytes(path, file.Data);

                // The title falls back from the signature's Name to its ToString, and is null when
                // the link has no signature, which leaves an empty place in subject and body.
                var title = link.Signature?.Name ?? link.Signature?.ToString();
                // A judgment takes its judgment header as subject, or the title when there is no
                // header; any other document gets the ConsolidatedText resource, a colon and the
                // title.
                var subject = link.Signature != null && link.Signature.IsJudgment
                    ? link.JudgmentHeader?.ToString() ?? title
                    : $"{Resources.ConsolidatedText}: {title}";

                // No recipient and no sender are given, so the user addresses the message in the
                // compose window.
                return Send(subject, $"{Resources.Document} {title} {Resources.InAttachment}.", null, null, path);
            }
            finally
            {
                // Runs only after the compose window is closed, so the attachment exists for as
                // long as the mail client works with it.
                DeleteFolder(folder);
            }
        }

        public int SendJudgemntDocumentByEmail(string documentPath, JudgmentHeader judgmentHeader, ConvertFileType fileType)
        {
            // Null, empty and non-existent paths all raise the same exception, with the path as
            // the file name.
            if (string.IsNullOrEmpty(documentPath) || !System.IO.File.Exists(documentPath))
            {
                throw new FileNotFoundException(Resources.SendingEmail_Error_DocumentNotFound, documentPath);
            }

            // Without a header the file name without its extension is used, so a path ending in
            // ruling.pdf gives ruling.
            var header = judgmentHeader?.ToString() ?? Path.GetFileNameWithoutExtension(documentPath);
            return Send(header, $"{Resources.Document} {header} {Resources.InAttachment}.", null, null, documentPath);
        }

        public int SendCurrentDocumentByEmail(string path, string fileName)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                throw new FileNotFoundException(Resources.SendingEmail_Error_DocumentNotFound, path);
            }

            // fileName only fills subject and body; the attachment's name comes from path itself
            // in Send.
            return Send(fileName, $"{Resources.Document} {fileName} {Resources.InAttachment}.", null, null, path);
        }

        public int SendZipFileFromDirectory(string subject, string body, string directoryPath, string recipient, string senderName)
        {
            // Checked before the temporary folder exists, so this error leaves nothing to clean
            // up.
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException(directoryPath);
            }

            var folder = CreateTemporaryFolder();
            try
            {
                // Subject plus .zip passes through ReplaceInvalidCharsInFileName with a space,
                // because the subject also names the archive.
                var zipPath = Path.Combine(folder, (subject + ".zip").ReplaceInvalidCharsInFileName(" "));
                // The archive is disposed before Send, so it is fully written to disk when the
                // mail client reads it.
                using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    // Only files directly in the directory are packed, subfolders are not
                    // searched, and each entry is named by its file name alone.
                    foreach (var file in Directory.GetFiles(directoryPath))
                    {
                        // Logs are open for appending; they are read through a shared stream.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var target = zip.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }

                // Here the recipient is passed, so the compose window opens already addressed.
                return Send(subject, body, recipient, senderName, zipPath);
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        /// <summary>
        /// senderName is given as the message's originator; most mail clients send from their
        /// own account anyway.
        /// </summary>
        private static int Send(string subject, string body, string recipient, string senderName, string attachmentPath)
        {
            // Every block handed to unmanaged code is recorded here so that the finally block
            // frees it, whatever happens.
            var allocated = new List<IntPtr>();

            try
            {
                // One MapiFileDesc is pointed to by Files with FileCount 1; Position -1 leaves the
                // attachment's place in the text to the mail client.
                var message = new NativeMethods.MapiMessage
                {
                    Subject = subject,
                    NoteText = body,
                    FileCount = 1,
                    Files = Allocate(new NativeMethods.MapiFileDesc { Position = -1, PathName = attachmentPath, FileName = Path.GetFileName(attachmentPath) }, allocated)
                };

                if (!string.IsNullOrEmpty(recipient))
                {
                    message.RecipCount = 1;
                    // RecipCount must agree with the structures at Recips; the address gets the
                    // SMTP: prefix that Simple MAPI uses for an address type.
                    message.Recips = Allocate(new NativeMethods.MapiRecipDesc { RecipClass = NativeMethods.MapiTo, Name = recipient, Address = "SMTP:" + recipient }, allocated);
                }

                if (!string.IsNullOrEmpty(senderName))
                {
                    message.Originator = Allocate(new NativeMethods.MapiRecipDesc { Name = senderName }, allocated);
                }

                // Session and window handle are zero, so MAPISendMail logs on by itself and the
                // compose window has no parent window.
                var result = NativeMethods.MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, NativeMethods.MapiLogonUi | NativeMethods.MapiDialog, 0);
                // 0 (sent) and 1 (cancelled) are not errors; only higher codes are logged.
                if (result > NativeMethods.MapiUserAbort)
                {
                    Logger.ErrorFormat("{0} MAPISendMail returned {1}.", Resources.SendingEmailError, result);
                }

                return result;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No Simple MAPI mail client is installed.
                Logger.Error(Resources.SendingEmailError, e);
                // Returned as 2 so that callers see the same code as for any other failure.
                return NativeMethods.MapiEFailure;
            }
            finally
            {
                // The blocks are freed only after MAPISendMail returns, since the message points
                // into them until then.
                allocated.ForEach(Marshal.FreeHGlobal);
            }
        }

        private static IntPtr Allocate(object structure, List<IntPtr> allocated)
        {
            // Recorded before the structure is copied in, so the block is freed even if
            // StructureToPtr throws; false because the new block holds no old structure to
            // release.
            var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
            allocated.Add(pointer);
            Marshal.StructureToPtr(structure, pointer, false);
            return pointer;
        }

        private static string CreateTemporaryFolder()
        {
            // A new GUID in the N format (32 hex digits) gives each send its own folder under
            // RalreLin in the temp path; CreateDirectory also creates the missing parent folders.
            var folder = Path.Combine(Path.GetTempPath(), "RalreLin", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                // A failure is only logged: this runs in finally blocks, where a throw would
                // replace the send's result or its original exception.
                Directory.Delete(folder, true);
            }
            catch (Exception e)
            {
                Logger.Warn("Temporary folder " + folder + " not removed.", e);
            }
        }
    }
}
