/*
 * Turns exported message fields into a MIME file, and provides two text helpers for the form.
 * WriteMessageFile fills one Mime object from its string arguments. It splits the recipient and
 * sender lists into mailbox addresses, sets the date and subject, and turns headerValues into
 * repeated headers through ConvertToStringList. It then adds one child part per attachment file
 * and one body part, and writes the whole message to disk. ReadTextFile loads a file's text
 * without NUL characters, and ConvertHtmlToText runs a fixed chain of string and regex
 * replacements over HTML to give plain text; none of the methods use shared fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using MailEncoding;

namespace PelteTor {

    public partial class ExportNSFOptions : Form {

        /// <summary>
        /// Returns null for a null value and otherwise a new list with one string per element, in
        /// the same order. The caller depends on the exceptions thrown here being caught further
        /// up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List
        <string> ConvertToStringList(object value)
        {
            List<string> list = new List<string>(); if ((value) == (null))
            { return null; }
            else { }
            value.GetType();
            // The cast accepts any object[], and a string[] also passes through array covariance.
            // Any other type throws InvalidCastException, and a null element throws
            // NullReferenceException at ToString.
            object[] items = (object[])(value);
            foreach (var item in items)
            {
                list.Add((item).ToString());
            }
            return list;
        }

        /// <summary>
        /// Builds a multipart/mixed message and writes it to filePath. Each section (recipients,
        /// senders, date, headers, attachments, body) has its own catch, so a failure in one only
        /// drops that section and the rest still runs; a failed save is shown and gives "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string WriteMessageFile(string filePath, string date, string body, string bodyFormat, string attachments, string from, string fromAddress, string to, string subject, object headerValues)
        {
            // fileName is reassigned for each attachment and read only inside that loop, so it
            // carries no value between sections.
            string fileName = "";
            // This outer try catches only what the per-section catches let through, such as the
            // NullReferenceException from to.Trim() when to is null. In that case nothing is
            // saved, and filePath is still returned at the end.
            try
            {
                // Every section writes into mainEntity, the root part. To is created here, so the
                // recipient loop can add to it, and it exists even when to is empty.
                Mime mime = new Mime(); MimeEntity mainEntity = mime.MainEntity; mainEntity.To = new AddressList();

                // Add the addresses into a list
                to = to.Trim();
                try
                {
                    if ((to != (""))) {
                        // Regex.Split with the string-table separator returns at least one
                        // element. Empty pieces, from leading, trailing or doubled separators, are
                        // skipped just below.
                        string[] recipients = System.Text.RegularExpressions.Regex.Split(to, (StringTable.StringDecoder.Decode(4644))); foreach (var recipient in recipients)
                        {
                            if ((recipient != ("")))
                            {
                                // Check for friendly names
                                string[] recipientParts = System.Text.RegularExpressions.Regex.Split(recipient, (StringTable.StringDecoder.Decode(4650))); 
                                int partCount = (0); string displayName = (""); 
                                string address = ("");
                                // A recipient without the second separator goes whole into
                                // MailboxAddress. With two or more parts, the first is the display
                                // name and the second the address, and any further parts are
                                // dropped.
                                partCount = recipientParts.Length; if ((partCount) == (1)) { mainEntity.To.Add(new MailboxAddress(recipient)); } else
                                {
                                    // Only in this multi-part branch does the address have one
                                    // string-table sequence swapped for another before it is used.
                                    if ((partCount) > (1))
                                    { displayName = recipientParts[0]; address = recipientParts[1]; address = address.Replace((StringTable.StringDecoder.Decode(4656)), (StringTable.StringDecoder.Decode(4662))); }
                                    else { }
                                    // When the name and the address come out identical, the
                                    // one-argument constructor is used instead of passing the same
                                    // value twice.
                                    if ((displayName) == (address))
                                    { mainEntity.To.Add(new MailboxAddress(displayName)); }
                                    else { mainEntity.To.Add(new MailboxAddress(displayName, address)); }
                                }
                            }
                            else { }
                        }
                    }
                    else { }
                }
                catch { }
                // Add the addresses into a list
                if ((from != (""))) { try { mainEntity.From = new AddressList(); from = from.Trim(); string[] senders = System.Text.RegularExpressions.Regex.Split(from, (StringTable.StringDecoder.Decode(4644))); foreach (var sender in senders) { if ((sender != (""))) { string[] senderParts = System.Text.RegularExpressions.Regex.Split(sender, (StringTable.StringDecoder.Decode(4650))); int senderPartCount = (0); senderPartCount = senderParts.Length; if ((senderPartCount) == (1)) { mainEntity.From.Add(new MailboxAddress(sender)); } else { string senderName = (""); string senderAddress = (""); if ((senderPartCount) > (1)) { senderName = senderParts[(0)]; senderName = senderName.Replace((StringTable.StringDecoder.Decode(822)), ("")); senderName = senderName.Replace((StringTable.StringDecoder.Decode(4616)), ("")); senderAddress = senderParts[(1)]; senderAddress = senderAddress.Replace((StringTable.StringDecoder.Decode(4656)), (StringTable.StringDecoder.Decode(4662))); } else { } if ((senderName) == (senderAddress)) { mainEntity.From.Add(new MailboxAddress(senderName)); } else { mainEntity.From.Add(new MailboxAddress(senderName, senderAddress)); } } } else { } } } catch { } }
                // The sender handling just above follows the recipient rules but also strips two
                // string-table sequences from the name part. A null from passes its "" check and
                // then fails at Trim inside its own try, which leaves From as an empty list.
                if (date != null)
                {
                    // DateTime.Parse follows the current culture, and text it cannot parse is
                    // ignored, so Date stays unset. The null check comes first because null != ""
                    // would be true and null would reach Parse.
                    if ((date != (""))) { try { mainEntity.Date = DateTime.Parse(date); } catch { } }
                    else { }
                }
                else { }
                // Subject
                if ((subject != null)) { mainEntity.Subject = subject; }
                else { }
                // Add headers
                try
                {
                    // Each string from headerValues is added under the same header name from the
                    // string table, so three entries give three headers with that one name. A null
                    // headerValues makes ConvertToStringList return null, the foreach then throws,
                    // and the catch leaves the message without these headers.
                    List<string> headerLines = ConvertToStringList(headerValues); foreach (var headerLine in headerLines)
                    {
                        mainEntity.Header.Add((StringTable.StringDecoder.Decode(4668)), headerLine);
                    }
                }
                catch { }
                // Multipart email
                try
                {
                    // The root type is set to multipart/mixed before the attachments check, so it
                    // holds even with no attachments. A null attachments string passes the ""
                    // check and makes Regex.Split throw, which skips only the attachment loop.
                    mainEntity.ContentType = MediaType_enum.Multipart_mixed; if ((((attachments != (""))))) 
                    {
                        // Attachments
                        string[] attachmentPaths = System.Text.RegularExpressions.Regex.Split(attachments, (StringTable.StringDecoder.Decode(1778))); foreach (var attachmentPath in attachmentPaths)
                        {
                            if ((attachmentPath != ("")))
                            {
                                // Each non-empty path gets its own child part, which starts as
                                // application/octet-stream and keeps that type unless a check
                                // below matches.
                                fileName = System.IO.Path.GetFileName(attachmentPath); MimeEntity attachmentEntity = mainEntity.ChildEntities.Add(); attachmentEntity.ContentType = MediaType_enum.Application_octet_stream;

                                // The checks use Contains on the lowercased full path, so a match
                                // anywhere in it counts, folder names included. They are tried in
                                // order and the first hit wins, giving an inline image type. No
                                // hit leaves octet-stream with attachment disposition.
                                if ((attachmentPath.ToLower().Contains((StringTable.StringDecoder.Decode(4690))))) { attachmentEntity.ContentType = MediaType_enum.Image; attachmentEntity.ContentDisposition = ContentDisposition_enum.Inline; }
                                else
                                {
                                    if ((attachmentPath.ToLower().Contains((StringTable.StringDecoder.Decode(4702))))) { attachmentEntity.ContentType = MediaType_enum.Image; attachmentEntity.ContentDisposition = ContentDisposition_enum.Inline; }
                                    else
                                    {
                                        if ((attachmentPath.ToLower().Contains((StringTable.StringDecoder.Decode(4714))))) { attachmentEntity.ContentType = MediaType_enum.Image_jpeg; attachmentEntity.ContentDisposition = ContentDisposition_enum.Inline; }
                                        else
                                        {
                                            if ((attachmentPath.ToLower().Contains((StringTable.StringDecoder.Decode(4728))))) { attachmentEntity.ContentType = MediaType_enum.Image_gif; attachmentEntity.ContentDisposition = ContentDisposition_enum.Inline; }
                                            else
                                            {
                                                if ((attachmentPath.ToLower().Contains((StringTable.StringDecoder.Decode(4740))))) { attachmentEntity.ContentType = MediaType_enum.Image_tiff; attachmentEntity.ContentDisposition = ContentDisposition_enum.Inline; }
                                                else { attachmentEntity.ContentDisposition = ContentDisposition_enum.Attachment; }
                                            }
                                        }
                                    }
                                }
                                // DataFromFile reads the file into the part. If it throws, the
                                // part already added stays in the message and the remaining
                                // attachment paths are skipped, while the body section still runs.
                                attachmentEntity.ContentTransferEncoding = ContentTransferEncoding_enum.Base64; attachmentEntity.ContentDisposition_FileName = fileName; attachmentEntity.DataFromFile(attachmentPath);
                            }
                            else { }
                        }
                    }
                    else { }
                }
                catch { }
                // Add the body text
                try
                {
                    // The body part is added after the attachments, so it is the last child. It is
                    // created before bodyFormat is checked, so a format matching neither
                    // string-table value leaves an added part with no type, encoding or text set
                    // here.
                    MimeEntity bodyEntity = mainEntity.ChildEntities.Add(); if ((bodyFormat == (StringTable.StringDecoder.Decode(4754))))
                    { bodyEntity.ContentType = MediaType_enum.Text_plain; bodyEntity.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable; bodyEntity.ContentDisposition = ContentDisposition_enum.Inline; bodyEntity.DataText = body; }
                    else
                    {
                        if ((bodyFormat == (StringTable.StringDecoder.Decode(4764))))
                        { bodyEntity.ContentType = MediaType_enum.Text_html; bodyEntity.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable; bodyEntity.ContentDisposition = ContentDisposition_enum.Inline; bodyEntity.DataText = body; }
                        else { }
                    }
                }
                catch { }
                // Save the file
                try { mime.ToFile(filePath); } catch (Exception ex) { MessageBox.Show(ex.Message); return ""; }
            }
            catch { }
            // Reached both after a successful save and after the outer catch has swallowed an
            // exception.
            return filePath;
        }

        /// <summary>
        /// Reads the file one char at a time and appends every char except U+0000; an empty file
        /// gives "". The reader starts as UTF-8, but with detectEncodingFromByteOrderMarks set to
        /// true a byte order mark for another Unicode encoding switches it. A missing or unreadable
        /// file throws to the caller, since nothing here catches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private static string ReadTextFile(string path)
        {
            System.IO.StreamReader reader; string fileText = (""); char character; int
            count = (0); {

                // EndOfStream is checked before each Read, so Read does not return -1 inside the
                // loop and the char cast only sees characters read from the file.
                reader = new System.IO.StreamReader(path, System.Text.Encoding.UTF8,
                true); while (!reader.EndOfStream) { character = ((char)(reader.Read())); if (System.Convert.ToInt32(character)
                 != 0)
                          { fileText = (fileText + character); } count++; } reader.Close(); reader.Dispose();
            }
            return fileText;
        }

        /// <summary>
        /// Applies a fixed sequence of replacements, each to the previous result. Because each
        /// pattern sees the output of the earlier steps, moving a step can change the text. Every
        /// regex step ignores case. source must not be null, since Replace is called on it
        /// directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertHtmlToText(string source)
        {
            // The first three steps are plain string replacements: two sequences become the same
            // string-table value and a third is removed. A later regex step writes that removed
            // value back as its replacement, so it can still appear in the result.
            var result = source.Replace((StringTable.StringDecoder.Decode(4776)), StringTable.StringDecoder.Decode(4662)); result = result.Replace(
            (StringTable.StringDecoder.Decode(4782)), StringTable.StringDecoder.Decode(4662)); result = result.Replace((StringTable.StringDecoder.Decode(4788)), string.Empty); result = System.Text.RegularExpressions.Regex.Replace(result, 
            (StringTable.StringDecoder.Decode(4794)), (StringTable.StringDecoder.Decode(4662)));
            // Each Regex.Replace decodes its pattern and replacement on every call. A replacement
            // of string.Empty deletes every match of that pattern.
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(4806)), 
            (StringTable.StringDecoder.Decode(4844)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(4860)), (StringTable.StringDecoder.Decode(4910)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(4928)), string.Empty, 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(4970)),
            (StringTable.StringDecoder.Decode(5012)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5032)), 
            (StringTable.StringDecoder.Decode(5086)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5108)), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5158)), 
            (StringTable.StringDecoder.Decode(5198)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5216)),
            (StringTable.StringDecoder.Decode(5268)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5288)), string.Empty, 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5334)),
            (StringTable.StringDecoder.Decode(4788)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5368)), 
            (StringTable.StringDecoder.Decode(5396)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5404)), (StringTable.StringDecoder.Decode(5396)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5432)), 
            (StringTable.StringDecoder.Decode(5468)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5480)), (StringTable.StringDecoder.Decode(5468)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5514)), 
            (StringTable.StringDecoder.Decode(5546)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5554)), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5572)), 
            (StringTable.StringDecoder.Decode(4662)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5588)), (StringTable.StringDecoder.Decode(5604)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5614)), 
            (StringTable.StringDecoder.Decode(4650)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5634)), (StringTable.StringDecoder.Decode(4656)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5654)), 
            (StringTable.StringDecoder.Decode(5672)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result, 
            (StringTable.StringDecoder.Decode(5684)), (StringTable.StringDecoder.Decode(810)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(4650)),
            (StringTable.StringDecoder.Decode(4650)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(4656)), 
            (StringTable.StringDecoder.Decode(4656)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result,
            (StringTable.StringDecoder.Decode(5702)), (StringTable.StringDecoder.Decode(5718)), 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5728)),
            (StringTable.StringDecoder.Decode(5742)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5752)), 
            string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase); result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5776)),
            (StringTable.StringDecoder.Decode(5546)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5800)),
            (StringTable.StringDecoder.Decode(5824)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5832)),
            (StringTable.StringDecoder.Decode(5856)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5864)), 
            (StringTable.StringDecoder.Decode(5888)), System.Text.RegularExpressions.RegexOptions.IgnoreCase); 
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5896)),
            (StringTable.StringDecoder.Decode(5546)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result, (StringTable.StringDecoder.Decode(5920)),
            (StringTable.StringDecoder.Decode(5888)), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The loop reads result.Length again on each pass, and result gets shorter as
            // replacements succeed. On pass k, counting from 0, SpacesClean is its start value
            // plus k copies of one string-table piece, and SpacesTest is its start value plus k
            // copies of another. After three passes, for example, each carries three appended
            // pieces, so every pass targets runs one piece longer than the pass before.
            var SpacesClean = (StringTable.StringDecoder.Decode(5938)); var SpacesTest = (StringTable.StringDecoder.Decode(5948)); for (int i = (0); i < result.Length; i++)
            { result = result.Replace(SpacesClean, (StringTable.StringDecoder.Decode(5546))); result = result.Replace(SpacesTest,
            (StringTable.StringDecoder.Decode(5962))); SpacesClean += (StringTable.StringDecoder.Decode(4776)); SpacesTest += (StringTable.StringDecoder.Decode(4788)); }
            return result;
        }
    }
}
