/*
 * Holder classes for the export form's status display: each keeps a row count, an item string, or
 * references to the form, a Domino view collection or other holders, and its methods write those
 * values into the form's label, progress bar or message list. Holders point at each other instead
 * of copying values, so several text holders read one shared rowCount when they format a label.
 * Every method sets a WinForms control, so each must run on the thread that owns the form.
 */
using System.Windows.Forms;
using Domino;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using MailEncoding;

namespace PelteTor
{
    public partial class ExportNSFOptions : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reaches both the row number and the form through Owner, so Owner must be set before
        /// ShowRowStatus runs or the call throws NullReferenceException.
        /// </summary>
        private sealed class ExportStatusContext
        {
            public ExportNSFOptions.ProgressContext Owner;
            public ExportNSFOptions.SubjectHolder Tracker;
            public string MessagePath;

            public void ShowRowStatus()
            {
                // The label is the first decoded table string, the row number, the second decoded
                // string, then MessagePath; with rowCount 7 the number part is "7", and a null
                // MessagePath leaves the text ending after the second decoded string.
                Owner.owner.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + Owner.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        private sealed class SubjectContext
        {
            public string subject;
        }

        /// <summary>
        /// Keeps the row number and the form for a message row; the subject sits in a separate
        /// SubjectContext, the same type MessagePathContext also points to.
        /// </summary>
        private sealed class RowProgressContext
        {
            public ExportNSFOptions.SubjectContext SubjectHolder;
            public int rowCount;
            public ExportNSFOptions Options;

            public void ShowRowStatusWithSubject()
            {
                // A null SubjectHolder throws here, while a null subject adds nothing to the text,
                // because string concatenation treats null as empty.
                Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + SubjectHolder.subject;
            }

            public void RefreshRowProgress()
            {
                // ProgressBar throws ArgumentOutOfRangeException for a value outside
                // Minimum..Maximum; with Maximum 250, rowCount 250 is accepted and 251 is not.
                Options.exportProgressBar.Value = rowCount;
                // While no current progress item is set, the list refresh is skipped, but the bar
                // still moves.
                if (Options.currentProgress != null)
                {
                    Options.messageList.RefreshObject(Options.currentProgress);
                }
            }
        }

        /// <summary>
        /// Reads rowCount and the form through RowHolder at call time, so a change to
        /// RowHolder.rowCount appears on the next call.
        /// </summary>
        private sealed class MessagePathContext
        {
            public ExportNSFOptions.RowProgressContext RowHolder;
            public ExportNSFOptions.SubjectContext SubjectHolder;
            public string MessagePath;

            public void ShowMessagePathStatus()
            {
                RowHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        /// <summary>
        /// Sizes the progress bar to the number of entries in the view collection; call
        /// SetCollectionMaximum before any rowCount is written to the bar.
        /// </summary>
        private sealed class CollectionCountContext
        {
            public NotesViewEntryCollection notesViewCollection;
            public ExportNSFOptions Options;

            public void SetCollectionMaximum()
            {
                // Count is read on each call, so the maximum matches the collection at that
                // moment; an empty collection gives Maximum 0, leaving 0 as the only value the bar
                // accepts.
                Options.exportProgressBar.Maximum = notesViewCollection.Count;
            }
        }

        /// <summary>
        /// Pairs a row number with CollectionCountContext, so UpdateRowProgress depends on the
        /// maximum SetCollectionMaximum set.
        /// </summary>
        private sealed class RowCountContext
        {
            public ExportNSFOptions.CollectionCountContext CollectionHolder;
            public int rowCount;

            public void UpdateRowProgress()
            {
                CollectionHolder.Options.exportProgressBar.Value = rowCount;
                if (CollectionHolder.Options.currentProgress != null)
                {
                    CollectionHolder.Options.messageList.RefreshObject(CollectionHolder.Options.currentProgress);
                }
            }
        }

        /// <summary>
        /// Formats the status label from FullName, taking the row number from the shared RowHolder
        /// and the form from CollectionHolder.
        /// </summary>
        private sealed class EntryExportContext
        {
            public ExportNSFOptions.RowCountContext RowHolder;
            public ExportNSFOptions.CollectionCountContext CollectionHolder;
            public string FullName;

            public void ShowFullNameStatus()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + FullName;
            }

            /// <summary>
            /// Builds exactly the same label text as ShowFullNameStatus.
            /// </summary>
            public void ShowFullNameProgress()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + FullName;
            }
        }

        /// <summary>
        /// Follows the EntryExportContext pattern, but the label ends with MessagePath;
        /// FullNameHolder sits beside the shared row and collection holders.
        /// </summary>
        private sealed class ContactExportContext
        {
            public ExportNSFOptions.EntryExportContext FullNameHolder;
            public ExportNSFOptions.RowCountContext RowHolder;
            public ExportNSFOptions.CollectionCountContext CollectionHolder;
            public string MessagePath;

            public void ShowMessageStatus()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        private sealed class ContactVCardExportContext
        {
            public ExportNSFOptions.EntryExportContext FullNameHolder;
            public ExportNSFOptions.RowCountContext RowHolder;
            public ExportNSFOptions.CollectionCountContext CollectionHolder;
            public string MessagePath;

            public void ShowMessageLabel()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        /// <summary>
        /// Same role as CollectionCountContext for a second chain: ProgressValueContext and the
        /// subject and path holders below point to this type.
        /// </summary>
        private sealed class CollectionMaxContext
        {
            public NotesViewEntryCollection notesViewCollection;
            public ExportNSFOptions Options;

            public void SetProgressMaximum()
            {
                Options.exportProgressBar.Maximum = notesViewCollection.Count;
            }
        }

        /// <summary>
        /// UpdateProgressValue obeys the same range rule as RefreshRowProgress, so
        /// SetProgressMaximum must run first.
        /// </summary>
        private sealed class ProgressValueContext
        {
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public int rowCount;

            public void UpdateProgressValue()
            {
                CollectionHolder.Options.exportProgressBar.Value = rowCount;
                if (CollectionHolder.Options.currentProgress != null)
                {
                    CollectionHolder.Options.messageList.RefreshObject(CollectionHolder.Options.currentProgress);
                }
            }
        }

        /// <summary>
        /// Formats the status label from subject; both methods produce identical text.
        /// </summary>
        private sealed class SubjectStatusContext
        {
            public ExportNSFOptions.ProgressValueContext RowHolder;
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public string subject;

            public void ShowSubjectStatus()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + subject;
            }

            public void ShowSubjectProgress()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + subject;
            }
        }

        /// <summary>
        /// Each of the four path holders that follow keeps the same three references and writes the
        /// same label format; only the trailing string field differs.
        /// </summary>
        private sealed class EmlPathContext
        {
            public ExportNSFOptions.SubjectStatusContext SubjectHolder;
            public ExportNSFOptions.ProgressValueContext RowHolder;
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public string emlpath;

            public void ShowEmlPathStatus()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + emlpath;
            }
        }

        private sealed class MsgPathLabelContext
        {
            public ExportNSFOptions.SubjectStatusContext SubjectHolder;
            public ExportNSFOptions.ProgressValueContext RowHolder;
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public string MessagePath;

            public void ShowMsgPathLabel()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        private sealed class MessageTextContext
        {
            public ExportNSFOptions.SubjectStatusContext SubjectHolder;
            public ExportNSFOptions.ProgressValueContext RowHolder;
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public string MessagePath;

            public void ShowMessageText()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }

        private sealed class MessageOutputContext
        {
            public ExportNSFOptions.SubjectStatusContext SubjectHolder;
            public ExportNSFOptions.ProgressValueContext RowHolder;
            public ExportNSFOptions.CollectionMaxContext CollectionHolder;
            public string MessagePath;

            public void ShowMessageOutput()
            {
                CollectionHolder.Options.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + RowHolder.rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + MessagePath;
            }
        }
    }
}
