/*
 * Turns parsed MIME messages into MAPI messages and adds them to a folder, and runs the export
 * options dialog: format choice, size limit, output folder, cancel and close. AddMail parses an
 * .eml file with Mime.Parse. GetMessageHeader then copies the senders, recipients, subject and
 * date into a new MapiMessage, and AddMail adds attachments and a body before storing the message
 * in lastFolder. The format handlers and the combo-box handler write the shared exportFormat field
 * from Base64-encoded names and switch the split-by-size controls on or off. Cancelling and
 * closing work with exportThread through the shared cancelRequested flag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Aspose.Email;
using System.Threading;
using System.IO;
using System.Security.Principal;
using MailEncoding;

namespace PelteTor
{
    public partial class ExportNSFOptions : Form
    {
        /// <summary>
        /// Decodes the bytes with StreamReader's default rules: UTF-8 unless a byte-order mark
        /// names another encoding. AddMail uses it to turn an entity's raw data into body text.
        /// </summary>
        private static string ReadBytesAsText(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Walks every entity, not just the main one. Sender and subject are overwritten by later
        /// entities, while recipients pile up in the order Cc, Bcc, To for each entity. If two
        /// entities both carry a From, the message ends with the second one's sender.
        /// </summary>
        public void GetMessageHeader(Mime mime, MapiMessage msg)
        {
            MimeEntity[] allEntities = mime.MimeEntities;
            if (allEntities != null)
            {
                int entityCount = allEntities.Length;
                for (int k = 0; k < entityCount; k++)
                {
                    if (allEntities[k].From != null)
                    {
                        try
                        {
                            AddressList from = allEntities[k].From;
                            // Within one From list, each mailbox overwrites the previous one, so
                            // the last address in the list becomes the sender.
                            for (int i = 0; i < from.Count; i++)
                            {
                                if (from[i] != null)
                                {
                                    try
                                    {
                                        // An entry that is not a MailboxAddress makes this cast
                                        // throw. The inner catch skips that entry and lets the
                                        // loop go on to the next address.
                                        MailboxAddress mailbox = (MailboxAddress)from[i];
                                        if (mailbox != null)
                                        {
                                            msg.SenderName = mailbox.DisplayName;
                                            msg.SenderEmailAddress = mailbox.EmailAddress;
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    if (allEntities[k].Cc != null)
                    {
                        try
                        {
                            AddressList cc = allEntities[k].Cc;
                            for (int i = 0; i < cc.Count; i++)
                            {
                                if (cc[i] != null)
                                {
                                    try
                                    {
                                        MailboxAddress mailbox = (MailboxAddress)cc[i];
                                        if (mailbox != null)
                                        {
                                            // Nothing here checks for duplicates, so an address
                                            // that appears in the Cc of two entities is added
                                            // twice.
                                            msg.Recipients.Add(mailbox.EmailAddress, mailbox.DisplayName, MapiRecipientType.MAPI_CC);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    if (allEntities[k].Bcc != null)
                    {
                        try
                        {
                            AddressList bcc = allEntities[k].Bcc;
                            for (int i = 0; i < bcc.Count; i++)
                            {
                                if (bcc[i] != null)
                                {
                                    try
                                    {
                                        MailboxAddress mailbox = (MailboxAddress)bcc[i];
                                        if (mailbox != null)
                                        {
                                            msg.Recipients.Add(mailbox.EmailAddress, mailbox.DisplayName, MapiRecipientType.MAPI_BCC);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    if (allEntities[k].To != null)
                    {
                        try
                        {
                            AddressList to = allEntities[k].To;
                            for (int i = 0; i < to.Count; i++)
                            {
                                if (to[i] != null)
                                {
                                    try
                                    {
                                        MailboxAddress mailbox = (MailboxAddress)to[i];
                                        if (mailbox != null)
                                        {
                                            msg.Recipients.Add(mailbox.EmailAddress, mailbox.DisplayName, MapiRecipientType.MAPI_TO);
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    // Only a non-null subject replaces the current one, so the last entity that
                    // has a subject decides it.
                    if (allEntities[k].Subject != null)
                    {
                        msg.Subject = allEntities[k].Subject;
                    }
                }
                // Both times come from the main entity and are set after the loop. An exception
                // here goes up to AddMail's catch, which then skips setting the read flag.
                msg.DeliveryTime = mime.MainEntity.Date;
                msg.ClientSubmitTime = mime.MainEntity.Date;
            }
        }


        /// <summary>
        /// Does nothing while lastFolder is null. Mime.Parse sits outside any try, so a parse
        /// failure reaches the caller. The message is still stored when the entity array is null,
        /// but then it has no headers, attachments or body.
        /// </summary>
        public void AddMail(string emlPath)
        {
            if (lastFolder != null)
            {
                Mime mime = Mime.Parse(emlPath);
                MimeEntity[] allEntities = mime.MimeEntities;
                MapiMessage msg = new MapiMessage();
                if (allEntities != null)
                {
                    try
                    {
                        GetMessageHeader(mime, msg);
                        // The read flag is set only when the header copy finished without
                        // throwing, because both calls share one try block.
                        msg.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                    }
                    catch
                    {

                    }
                    int attachmentCount = mime.Attachments.Length;
                    for (int i = 0; i < attachmentCount; i++)
                    {
                        // Attachments without a Content-Disposition file name are skipped
                        // entirely.
                        if (mime.Attachments[i].ContentDisposition_FileName != null)
                        {
                            try
                            {
                                msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].Data);
                            }
                            catch
                            {
                                // If adding the decoded Data fails, the attachment is tried once
                                // more with DataEncoded. If that fails too, the attachment is
                                // dropped silently.
                                try
                                {
                                    msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].DataEncoded);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                    try
                    {
                        // The body source is chosen in order of priority: the HTML part, then the
                        // text part, then raw entity data stored as RTF.
                        if (mime.BodyHtml != null)
                        {
                            msg.SetBodyContent(mime.BodyHtml, BodyContentType.Html);
                        }
                        else if (mime.BodyText != null)
                        {
                            // Text that has no HTML part but contains a closing-tag marker is
                            // markup, stored as HTML rather than plain text, so the test only
                            // decides which body type the text is passed as.
                            if (mime.BodyText.Contains("</"))
                            {
                                msg.SetBodyContent(mime.BodyText, BodyContentType.Html);
                            }
                            else
                            {
                                msg.SetBodyContent(mime.BodyText, BodyContentType.PlainText);
                            }
                        }
                        else
                        {
                            // Every entity that has data overwrites the body. So with three
                            // entities where only the first and third have data, the third one's
                            // text ends up as the body.
                            int entityCount = mime.MimeEntities.Length;
                            if (entityCount > 0)
                            {
                                for (int i = 0; i < entityCount; i++)
                                {
                                    MimeEntity entity = mime.MimeEntities[i];
                                    if (entity.Data != null)
                                    {
                                        byte[] entityData = entity.Data;
                                        msg.SetBodyContent(ReadBytesAsText(entityData), BodyContentType.Rtf);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                // The message is stored even when the header, attachment or body steps failed, so
                // a partly filled message is still added.
                lastFolder.AddMessage(msg);
            }
        }

        public string RemoveSpecialCharacters(string input)
        {
            // Each run of backslash, quote, double quote, angle bracket, ampersand, slash, percent
            // or hash becomes one space. For example, "a//b#c" turns into "a b c".
            return Regex.Replace(input, "[\\\\'\"<>&/%#]+", " ", RegexOptions.Compiled);
        }

        /// <summary>
        /// Turns Base64 into UTF-8 text. Invalid Base64 throws FormatException. Every message,
        /// caption and format name in this form goes through it.
        /// </summary>
        internal static string DecodeBase64Text(string value)
        {
            var textBytes = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(textBytes);
        }
        /// <summary>
        /// A null value gives an empty string. Any other value must be an object array with a
        /// non-null first element, or the cast, the index or ToString throws.
        /// </summary>
        internal static string FirstElementToString(object value)
        {
            if (value == null)
            {
                return "";
            }
            else
            {
                return ((object[])value)[0].ToString();
            }
        }

        /// <summary>
        /// Searches depth-first in pre-order and compares FullPath exactly, so the path must use
        /// the tree's separator and the same case. When several nodes match, the first one reached
        /// is returned.
        /// </summary>
        public TreeNode GetNodeFromPath(TreeNodeCollection nodes, string path)
        {
            TreeNode foundNode = null;

            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == path)  //this is the base case, the node's full path matches, we return it and break the recursion
                    return node;

                if (node.Nodes.Count > 0)   //if the node has children, send the recursion down a level for its children               
                    foundNode = GetNodeFromPath(node.Nodes, path);

                if (foundNode != null) //if the recursive call returns any non null value, break the recursion and return the found node, recursion trickles up
                    return foundNode;
            }

            return null; //the node can't be found, we have exhausted all the children levels already, return null
        }
        /// <summary>
        /// Empty text is accepted. Text that is not a number, or that overflows Int32, makes
        /// Convert.ToInt32 throw and goes to the catch branch. A negative number goes to the first
        /// branch. Both branches show a message, write back the reset value and refocus the box.
        /// Writing Text raises this handler again with the reset value.
        /// </summary>
        private void OnSizeLimitTextChanged(object sender , EventArgs e)
        {
            try
            {
                if (sizeLimitTextBox.Text != "" && Convert.ToInt32(sizeLimitTextBox.Text) < 0)
                {
                    MessageBox.Show(DecodeBase64Text("ITMwMjQtTWljcm9zb2Z0IENvcnBvcmF0aW9uIFN1Yi4iIGRpc3BsYXku"), DecodeBase64Text("Q29udmVydGVy"));
                    sizeLimitTextBox.Text = DecodeBase64Text("MA==");
                    sizeLimitTextBox.Focus();
                }
            }
            catch
            {
                MessageBox.Show(DecodeBase64Text("UGxlYXNlIEVudGVyIG9ubHkgUG9zaXRpdmUgTnVtYmVyICE="), DecodeBase64Text("Q29udmVydGVy"));
                sizeLimitTextBox.Text = DecodeBase64Text("MA==");
                sizeLimitTextBox.Focus();
            }
        }
        private void OnBrowseClicked(object sender, EventArgs e)
        {
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // outputFolder is updated on any OK result, even an empty one, but the text box
                // changes only when the path is non-empty.
                outputFolder = folderBrowserDialog.SelectedPath;

                if (outputFolder != "")
                {
                    folderPathTextBox.Text = outputFolder;
                }
            }
        }
        /// <summary>
        /// Each SelectFormat handler only stores its own encoded format name in exportFormat.
        /// Unlike OnFormatSelectionChanged, they leave the size controls alone.
        /// </summary>
        private void SelectFormatFive(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("TUJPWA==");
        }
        private void SelectFormatFour(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("QXBwbGUgTWFpbCBCb3g=");
        }

        private void SelectFormatSix(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("VGh1bmRlcmJpcmQ=");
        }

        private void SelectFormatOne(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("UFNU");
        }
      
        
        private void OnCancelConfirmClicked(object sender, EventArgs e)
        {
            // Nothing is stopped unless the user answers Yes.
            DialogResult result = MessageBox.Show(DecodeBase64Text("V291bGQgeW91IGxpa2UgdG8gU3RvcCB0aGUgQ29udmVyc2lvbiBQcm9jZXNz"), DecodeBase64Text("Q29udmVydGVy"), MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // The cancel flag is set before the thread is looked at; the worker reads it at
                // its next check.
                cancelRequested = 1;
                try
                {
                    // A worker that is still alive stops at that check and closes the form itself
                    // as its last step, so the form stays open for its last updates.
                    if (exportThread != null && exportThread.IsAlive)
                    {
                        return;
                    }
                }
                catch
                {
                }
                // With no worker running, the form closes at once after a confirmed cancel.
                Close();
            }
        }

        /// <summary>
        /// With no live worker the close goes ahead. Any exception from looking at the thread is
        /// ignored, so the close is not blocked by it.
        /// </summary>
        private void OnFormClosing(Object sender, FormClosingEventArgs e)
        {
            try
            {
                // While a worker is alive the form stays open: the worker is asked to stop, and it
                // closes the form itself once it has.
                if (exportThread != null && exportThread.IsAlive)
                {
                    cancelRequested = 1;
                    // Cancelling the close here is why the worker, not the user, ends up closing
                    // the form.
                    e.Cancel = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The decoded bytes begin with a four-byte length in machine byte order, followed by GZip
        /// data. The output buffer is sized from that length. For example, a prefix of 5 gives a
        /// 5-byte buffer, which is then decoded as UTF-8.
        /// </summary>
        internal static string DecompressBase64Text(string value)
        {
            byte[] b = Convert.FromBase64String(value);
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // Read the length of the decompressed string (from the first 4 bytes)
                var decompressedLength = BitConverter.ToInt32(b, 0);
                // Copying from offset 4 leaves only the compressed data in the stream. The
                // position is reset afterwards so that decompression reads from its start.
                memoryStream.Write(b, 4, b.Length - 4);

                var buffer = new byte[decompressedLength];

                memoryStream.Position = 0;
                using (var gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    gZipStream.Read(buffer, 0, buffer.Length);
                }
                return Encoding.UTF8.GetString(buffer);
            }
        }

        private void OnFormLoad(object sender , EventArgs e)
        {
            // The license is applied before the default format is selected.
            ApplyLicense();
            // FindString returns -1 when no item matches, and setting SelectedIndex to -1 leaves
            // the combo box with no selection.
            int formatIndex = formatComboBox.FindString(DecodeBase64Text("UFNU"));
            formatComboBox.SelectedIndex = formatIndex;
            
            // Adds to the label's existing text, with SoftwareAs placed between two encoded
            // pieces.
            pathLabel.Text = pathLabel.Text + DecodeBase64Text("RG9taW5vIE5TRiB0byA=") + SoftwareAs + DecodeBase64Text("IENvbnZlcnRlciBJbmZvcm1hdGlvbgo=");

        }
        /// <summary>
        /// Swaps one encoded token for another before Base64 decoding. It then decrypts with AES,
        /// using a key and IV derived from the password with Rfc2898DeriveBytes. The plaintext is
        /// read as UTF-16 (Encoding.Unicode), and ApplyLicense passes that result on to
        /// DecompressBase64Text.
        /// </summary>
        internal static string DecryptLicenseText(string cipherText)
        {
            string pass = "LICENSE_PASSWORD_PLACEHOLDER";
            cipherText = cipherText.Replace(DecodeBase64Text("TUJPWA=="), DecodeBase64Text("VjNMM3kzOUg2aWw3LzFNQThvTjNmYmV4WmxpSk9SM3JmN05icGJ1cUEzQT0="));
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (System.Security.Cryptography.Aes encryptor = System.Security.Cryptography.Aes.Create())
            {
                System.Security.Cryptography.Rfc2898DeriveBytes pdb = new System.Security.Cryptography.Rfc2898DeriveBytes(pass, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                encryptor.Key = pdb.GetBytes(32);
                // Key and IV come from two calls in a row on the same derivation: the first 32
                // bytes form the key and the next 16 the IV. Changing the call order would change
                // both.
                encryptor.IV = pdb.GetBytes(16);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        // Closing the CryptoStream flushes the final block. This has to happen
                        // before ms.ToArray, or the last bytes of plaintext would be missing.
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }

        /// <summary>
        /// Runs the chain decrypt, then decompress into license XML, then Aspose.Email SetLicense.
        /// Every failure is swallowed, so the form load continues whatever happens here.
        /// </summary>
        private void ApplyLicense()
        {
            try
            {
                try
                {
                    string enc = "LICENSE_DATA_PLACEHOLDER";
                    Aspose.Email.License l = new Aspose.Email.License();
                    enc = DecryptLicenseText(enc);
                    string xmlStr = DecompressBase64Text(enc);
                    MemoryStream stream = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(xmlStr));
                    stream.Seek(0, SeekOrigin.Begin);
                    l.SetLicense(stream);
                    stream.Close();
                }
                catch
                {

                }
            }
            catch
            {

            }
        }

        private void SelectFormatThree(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("TVNHIExhcmdlIFNpemUgRmlsZXM=");
        }
        
        private void SelectFormatSeven(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("RU1M");
        }

        private void SelectFormatTwo(object sender, EventArgs e)
        {
            exportFormat = DecodeBase64Text("UlRG");
        }

        /// <summary>
        /// A cleared selection (-1) changes nothing. Each matching name sets exportFormat and the
        /// visibility of the size controls. Text that matches none of them falls through to the
        /// default at the end.
        /// </summary>
        private void OnFormatSelectionChanged(object sender, EventArgs e)
        {
            if (formatComboBox.SelectedIndex == -1)
            {
                return;
            }
			
            // This branch and the default at the end are the ones that show the size limit box and
            // the split-by-size check box.
            if (formatComboBox.Text == DecodeBase64Text("UFNU"))
            {
                exportFormat = DecodeBase64Text("UFNU");
                sizeLimitTextBox.Visible = true;
                splitBySizeCheckBox.Visible = true;
                return;
            }
            if (formatComboBox.Text == DecodeBase64Text("UlRG"))
            {
                exportFormat = DecodeBase64Text("UlRG");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }
            
            if (formatComboBox.Text == DecodeBase64Text("UFNU"))
            {
                exportFormat = DecodeBase64Text("UFNU");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }
            if (formatComboBox.Text == DecodeBase64Text("TVNHIExhcmdlIFNpemUgRmlsZXM="))
            {
                exportFormat = DecodeBase64Text("TVNHIExhcmdlIFNpemUgRmlsZXM=");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }
            if (formatComboBox.Text == DecodeBase64Text("RU1M"))
            {
                exportFormat = DecodeBase64Text("RU1M");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }
            if (formatComboBox.Text == DecodeBase64Text("TUJPWA=="))
            {
                exportFormat = DecodeBase64Text("TUJPWA==");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }

            if (formatComboBox.Text == DecodeBase64Text("QXBwbGUgTWFpbCBCb3g="))
            {
                exportFormat = DecodeBase64Text("QXBwbGUgTWFpbCBCb3g=");
                sizeLimitTextBox.Visible = false;
                splitBySizeCheckBox.Visible = false;
                return;
            }

            // The fallback uses the same name and visibility as the first branch.
            exportFormat = DecodeBase64Text("UFNU");
            sizeLimitTextBox.Visible = true;
            splitBySizeCheckBox.Visible = true;
        }
        private void HandleNoOpEvent(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Disposes the designer's component container, when one exists, before the base Form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
