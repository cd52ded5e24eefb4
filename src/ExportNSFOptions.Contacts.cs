/*
 * Reads the entries of a named view in the open Domino database and writes each one as a contact
 * in one of four outputs picked by exportFormat: a row of a delimited text file, a MAPI contact
 * added to lastFolder, one MSG file per contact, or one vCard file per contact. Each entry's item
 * values are read into local strings, and the chosen branch maps those strings onto its output.
 * EscapeCsvField prepares values for the delimited row, while FirstElementToString,
 * RemoveSpecialCharacters and AddPendingItemToList come from the rest of the class. The method
 * shares class state (database, exportFolderPath, tempPath, exportFormat, SoftwareAs, OutputFile,
 * lastFolder, the progress bar, status label and messageList) and reaches controls through Invoke
 * so it can run off the UI thread. A failure on one entry is shown in a message box and the loop
 * carries on with the next entry.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PelteTor
{
    public partial class ExportNSFOptions
    {
        /// <summary>
        /// A field of the delimited file, with each quote piece (4616) in it doubled, so that a
        /// quote, delimiter or line break in the value stays inside its quoted field.
        /// </summary>
        private static string EscapeCsvField(string value)
        {
            // Replace is an instance call, so value must not be null. Example: a value holding one
            // quote piece between two letters comes back with that piece twice between them; a
            // value without the piece is returned unchanged.
            return value.Replace(StringTable.StringDecoder.Decode(4616), StringTable.StringDecoder.Decode(4616) + StringTable.StringDecoder.Decode(4616));
        }

        /// <summary>
        /// NoInlining keeps the JIT from folding this method into its caller. The method exports
        /// the view named viewName with the settings already stored in the class fields, so
        /// exportFolderPath, exportFormat and, for the contact branches, tempPath and lastFolder
        /// must be set before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportViewAsContacts(string viewName)
        {
            // Covers the steps outside the per-entry try: looking up the view, creating the
            // writer, writing the header and closing it. An exception in any of them ends the
            // whole export and is reported in a single message box.
            try
            {
                // Reused first for the header line and then for every row of the delimited file.
                string csv_data = "";
                // Built by plain concatenation with the piece at 1828. The path is computed for
                // every format but only opened in the delimited branch.
                string csvFilePath = exportFolderPath + StringTable.StringDecoder.Decode(1828);

                // With no database open the method does nothing and shows no message.
                if (database != null)
                {
                    // AllEntries holds every entry of the view, and the loop below walks it by
                    // position.
                    Domino.NotesView view = database.GetView(viewName);
                    Domino.NotesViewEntryCollection collection = view.AllEntries;
                    // The bar is only reset for views with more than 100 entries, and the count is
                    // then kept in fOptMode.fEntriesCount. For 100 or fewer the bar keeps whatever
                    // range it had before this call. Invoke runs the delegate on the UI thread and
                    // waits for it to finish.
                    if (collection.Count > 100)
                        exportProgressBar.Invoke((MethodInvoker)delegate
                            {
                                fOptMode.fEntriesCount = collection.Count;
                                exportProgressBar.Value = 0;
                                exportProgressBar.Minimum = 0;

                                // The maximum equals the entry count, so setting Value to rowCount
                                // on the last entry fills the bar; with 250 entries the range is 0
                                // to 250.
                                exportProgressBar.Maximum = fOptMode.fEntriesCount;
                            });

                    // The file and its header are prepared once, before the loop, so that each row
                    // written later lands beneath the header.
                    if (exportFormat == StringTable.StringDecoder.Decode(626))
                    {
                        // This StreamWriter constructor replaces any existing file at csvFilePath.
                        // The writer stays open in OutputFile for the whole loop and is closed
                        // after it.
                        OutputFile = new StreamWriter(csvFilePath);

                        // The header comes from the piece at 1856. Its column order must match the
                        // 53 fields that each row writes.
                        csv_data = StringTable.StringDecoder.Decode(1856);
                        csv_data = csv_data + Environment.NewLine;

                        OutputFile.Write(csv_data);
                    }

                    // The number of entries the loop will visit, counted from position 1.
                    int noOfRows = 0;

                    // When SoftwareAs equals the piece at 3294 the export stops after 30 entries:
                    // a view with 45 entries gives 30, one with 12 gives 12. Any other value
                    // visits every entry.
                    if (SoftwareAs == StringTable.StringDecoder.Decode(3294))
                    {
                        if (collection.Count > 30)
                        {
                            noOfRows = 30;
                        }
                        else
                        { 
                            noOfRows = collection.Count;
                        } 
                    }
                    else
                    {
                        noOfRows = collection.Count;
                    }

                    // Controls may only be touched on the thread that created them. From another
                    // thread the work is handed to AddPendingItemToList through Invoke. On the UI
                    // thread, currentProgress is added to the list directly, refreshed, and the
                    // last row is scrolled into view.
                    if (exportProgressBar.InvokeRequired)
                        exportProgressBar.Invoke(new MethodInvoker(AddPendingItemToList));
                    else
                        if (currentProgress != null)
                        {
                            messageList.AddObject(currentProgress);
                            messageList.RefreshObject(currentProgress);
                            // After AddObject the list holds at least one item, so GetItemCount()
                            // - 1 is never below 0 and points at the row just added.
                            messageList.EnsureVisible(messageList.GetItemCount() - 1);
                        }

                    // GetNthEntry counts from 1, so rowCount runs from 1 to noOfRows inclusive.
                    // The same number drives the progress value, the status text, the temporary
                    // attachment folder and the suffix of each saved file name.
                    for (int rowCount = 1; rowCount <= noOfRows; rowCount++)
                    {
                        // Declared outside the inner try so that every entry starts with an empty
                        // body.
                        string body = "";                   
                        // Per-entry guard: an exception from reading, building, saving or updating
                        // the UI for this entry is shown, and the loop moves on to the next
                        // position.
                        try
                        {
                            // Fetches the entry at position rowCount; with the 30-entry cap only
                            // positions 1 to 30 are fetched.
                            Domino.NotesViewEntry viewEntry = collection.GetNthEntry(rowCount);
                            // Every field starts empty, and each output branch treats an empty
                            // string as "not set". A value that could not be read therefore leaves
                            // its column blank or its contact property untouched.
                            string txtAbbreviation = "";
                            string txtCompanyName = "";
                            string txtJobTitle = "";
                            string txtDepartment = "";
                            string txtAddress = "";
                            string txtNotes = "";
                            string txtCsvField1 = "";
                            string txtCsvField2 = "";
                            string txtspouse = "";
                            string txtchildren = "";
                            string txtBusinessPhone = "";
                            string txtBusinessFax = "";
                            string txtcario = "";
                            string txtbusiness2 = "";
                            string txthphone = "";
                            string txthfax = "";
                            string txtpersonalhomepage = "";
                            string txtWZipCode = "";
                            string txtWCountry = "";
                            string txtHomezip = "";
                            string txtHomecountry = "";
                            string txtbirthday = "";
                            string txtemail = "";
                            string txtemail1answame = "";
                            string txtFullName = "";
                            string txtCsvField3 = "";
                            string txtTDDPhone1 = "";
                            string txtCsvField4 = "";
                            string txtCsvField5 = "";
                            string txtPager = "";
                            string txtanniversary = "";
                            string txtCsvField6 = "";
                            string txtCsvField7 = "";
                            string txtCsvField8 = "";
                            string txtCsvField9 = "";
                            string txtMiddleinitial = "";
                            string txtlastname = "";
                            string txtCsvField10 = "";
                            string txtWstreet = "";
                            string txtWCity = "";
                            string txtWState = "";
                            string txthStreet = "";
                            string txthCity = "";
                            string txthState = "";
                            string txtfirstname = "";
                            string txtCInitial = "";
                            string txtClastname = "";
                            string txtHAddress = "";
                            string txtCsvField11 = "";
                            string txtCsvField12 = "";
                            string txtOAddress = "";
                            string txtWAddress = "";
                            string txtCsvField13 = "";
                            string txtAttachments = "";
                            // The document behind the entry supplies every item value read below
                            // and, later, its attachments.
                            Domino.NotesDocument document = viewEntry.Document;
                            if (viewEntry != null)
                            {
                                // All items are read inside one try with an empty catch. If one
                                // read throws, the fields read before it keep their values, the
                                // rest stay empty, and the entry is still written by the chosen
                                // branch.
                                try
                                {
                                    // body only reaches the contact outputs; the delimited row
                                    // built below has no column for it.
                                    body = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1752)));
                                    // For any SoftwareAs other than the piece at 662,
                                    // demoContenetText is put in front of the body text.
                                    if (SoftwareAs != StringTable.StringDecoder.Decode(662))
                                        body = demoContenetText + body;
                                    // Each field is the first element of the item whose name is
                                    // the decoded piece, turned into a string by
                                    // FirstElementToString. Only that first element is kept, so
                                    // multi-valued items lose their later values.
                                    txtAbbreviation = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3306)));
                                    txtCompanyName = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3328)));

                                    txtJobTitle = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3354)));
                                    txtDepartment = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3374)));
                                    txtAddress = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1602)));
                                    // In the contact branches this becomes the contact body unless
                                    // body is non-empty, since body is assigned later.
                                    txtNotes = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3398)));
                                    txtCsvField1 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3416)));
                                    txtCsvField2 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3438)));
                                    txtspouse = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3456)));
                                    // Split on commas later to fill the contact's list of
                                    // children.
                                    txtchildren = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3472)));
                                    txtBusinessPhone = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3492)));
                                    txtBusinessFax = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3530)));
                                    txtcario = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3574)));
                                    txtbusiness2 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3608)));
                                    txthphone = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3638)));
                                    txthfax = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3664)));
                                    txtpersonalhomepage = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3704)));
                                    txtWZipCode = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3722)));
                                    txtWCountry = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3744)));
                                    txtHomezip = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3774)));
                                    txtHomecountry = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3784)));
                                    // Kept as text here and parsed into a date only in the contact
                                    // branches.
                                    txtbirthday = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3802)));
                                    txtemail = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3822)));
                                    txtemail1answame = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3834)));
                                    // Used both as the contact's given name and as the first
                                    // choice for the saved file name.
                                    txtFullName = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3860)));
                                    txtCsvField3 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3880)));
                                    txtTDDPhone1 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3914)));
                                    txtCsvField4 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3938)));
                                    txtCsvField5 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3962)));
                                    txtPager = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(3986)));
                                    txtanniversary = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4008)));
                                    txtCsvField6 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4034)));
                                    txtCsvField7 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4068)));
                                    txtCsvField8 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4092)));
                                    txtCsvField9 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4116)));
                                    txtMiddleinitial = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4150)));
                                    txtlastname = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4164)));
                                    txtCsvField10 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4180)));
                                    txtWstreet = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4204)));
                                    txtWCity = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4246)));
                                    txtWState = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4270)));
                                    txthStreet = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4296)));
                                    txthCity = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4326)));
                                    txthState = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4338)));
                                    // Assigned to the given name after txtFullName, so it wins
                                    // when both are set. It also serves as the file name when
                                    // txtFullName is empty.
                                    txtfirstname = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4352)));
                                    txtCInitial = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4374)));
                                    txtClastname = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4404)));
                                    txtHAddress = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4424)));
                                    txtCsvField11 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4450)));
                                    txtCsvField12 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4476)));

                                    txtOAddress = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4518)));
                                    txtWAddress = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4552)));
                                    txtCsvField13 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4586)));
                                    // Starts empty for each entry. The contact branches append the
                                    // name of each attachment they find, followed by the piece at
                                    // 1778.
                                    txtAttachments = "";
                                }
                                catch (Exception)
                                { 
                                }
                            }
                            // The branches are an if/else-if chain on exportFormat, so at most one
                            // output is produced per entry. If no piece matches, nothing is
                            // written, but the progress bar still advances.
                            if (exportFormat == StringTable.StringDecoder.Decode(626))
                            {
                                // Each row opens and closes with the piece at 4616, and fields are
                                // joined by the piece at 4622; EscapeCsvField doubles that quote
                                // piece inside a value. The 53 fields must keep the order of the
                                // header line written before the loop. txtAttachments and body
                                // are not part of the row.
                                csv_data = StringTable.StringDecoder.Decode(4616) + EscapeCsvField(txtAbbreviation) + StringTable.StringDecoder.Decode(4622);

                                csv_data = csv_data + EscapeCsvField(txtCompanyName) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtJobTitle) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtDepartment) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtAddress) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtNotes) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField1) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField2) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtspouse) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtchildren) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtBusinessPhone) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtBusinessFax) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtcario) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtbusiness2) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txthphone) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txthfax) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtpersonalhomepage) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWZipCode) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWCountry) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtHomezip) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtHomecountry) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtbirthday) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtemail) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtemail1answame) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtFullName) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField3) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtTDDPhone1) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField4) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField5) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtPager) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtanniversary) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField6) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField7) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField8) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField9) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtMiddleinitial) + StringTable.StringDecoder.Decode(4622);

                                csv_data = csv_data + EscapeCsvField(txtlastname) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField10) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWstreet) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWCity) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWState) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txthStreet) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txthCity) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txthState) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtfirstname) + StringTable.StringDecoder.Decode(4622);

                                csv_data = csv_data + EscapeCsvField(txtCInitial) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtClastname) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtHAddress) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField11) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField12) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtOAddress) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtWAddress) + StringTable.StringDecoder.Decode(4622);
                                csv_data = csv_data + EscapeCsvField(txtCsvField13) + StringTable.StringDecoder.Decode(4616);
                                // Each row ends with the platform line break, so the file takes
                                // that convention.
                                csv_data = csv_data + Environment.NewLine;
                                // StreamWriter buffers its output, and the rows reach the disk as
                                // the buffer fills or when the writer is closed after the loop.
                                OutputFile.Write(csv_data);
                                // Invoke waits for the UI thread, so the captured rowCount is
                                // still the current value when the text is built. The total shown
                                // is collection.Count, not noOfRows; with the 30-entry cap on a
                                // 45-entry view the last text holds 30 and 45.
                                statusLabel.Invoke(new MethodInvoker(delegate() { statusLabel.Text = StringTable.StringDecoder.Decode(7068) + rowCount + StringTable.StringDecoder.Decode(7172) + collection.Count; }));
                            }
                            else if (exportFormat == StringTable.StringDecoder.Decode(370))
                            {
                                // A new contact is built for every entry. Each property is set
                                // only when its field is non-empty, so blank items leave the
                                // contact's defaults in place.
                                Aspose.Email.Mapi.MapiContact contact = new Aspose.Email.Mapi.MapiContact();
                                if (txtAbbreviation != "")
                                    contact.NameInfo.Nickname = txtAbbreviation;
                                if (txtCompanyName != "")
                                    contact.ProfessionalInfo.CompanyName = txtCompanyName;
                                if (txtJobTitle != "")
                                    contact.ProfessionalInfo.Title = txtJobTitle;
                                if (txtDepartment != "")
                                    contact.ProfessionalInfo.DepartmentName = txtDepartment;
                                if (txtAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtAddress;
                                if (txtNotes != "")
                                    contact.Body = txtNotes;
                                if (txtspouse != "")
                                    contact.PersonalInfo.SpouseName = txtspouse;
                                // Split keeps the spaces around commas: "Ann,Bob" gives two names,
                                // while "Ann, Bob" gives "Ann" and " Bob".
                                if (txtchildren != "")
                                    contact.PersonalInfo.Children = txtchildren.Split(',');
                                if (txtBusinessPhone != "")
                                    contact.Telephones.BusinessTelephoneNumber = txtBusinessPhone;
                                if (txtBusinessFax != "")
                                    contact.ElectronicAddresses.BusinessFax.FaxNumber = txtBusinessFax;
                                if (txtcario != "")
                                    contact.Telephones.CarTelephoneNumber = txtcario;
                                if (txtbusiness2 != "")
                                    contact.Telephones.Business2TelephoneNumber = txtbusiness2;
                                if (txthphone != "")
                                    contact.Telephones.HomeTelephoneNumber = txthphone;
                                if (txthfax != "")
                                    contact.ElectronicAddresses.HomeFax.FaxNumber = txthfax;
                                if (txtpersonalhomepage != "")
                                    contact.PersonalInfo.PersonalHomePage = txtpersonalhomepage;
                                if (txtWZipCode != "")
                                    contact.PhysicalAddresses.WorkAddress.PostalCode = txtWZipCode;
                                if (txtWCountry != "")
                                    contact.PhysicalAddresses.WorkAddress.Country = txtWCountry;
                                if (txtHomezip != "")
                                    contact.PhysicalAddresses.HomeAddress.PostalCode = txtHomezip;
                                if (txtHomecountry != "")
                                    contact.PhysicalAddresses.HomeAddress.Country = txtHomecountry;
                                // DateTime.TryParse uses the current culture. Text it cannot read
                                // leaves the date unset, and the contact is still added.
                                if (txtbirthday != "" && DateTime.TryParse(txtbirthday, out DateTime birthday))
                                    contact.Events.Birthday = birthday;
                                // txtemail becomes the display name of the first e-mail address,
                                // and txtemail1answame becomes the address itself.
                                if (txtemail != "")
                                    contact.ElectronicAddresses.Email1.DisplayName = txtemail;
                                if (txtemail1answame != "")
                                    contact.ElectronicAddresses.Email1.EmailAddress = txtemail1answame;
                                if (txtFullName != "")
                                    contact.NameInfo.GivenName = txtFullName;
                                if (txtTDDPhone1 != "")
                                    contact.Telephones.TtyTddPhoneNumber = txtTDDPhone1;
                                if (txtPager != "")
                                    contact.Telephones.PagerTelephoneNumber = txtPager;
                                // Parsed the same way as the birthday, so an unreadable
                                // anniversary is also left unset.
                                if (txtanniversary != "" && DateTime.TryParse(txtanniversary, out DateTime anniversary))
                                    contact.Events.WeddingAnniversary = anniversary;
                                if (txtMiddleinitial != "")
                                    contact.NameInfo.Initials = txtMiddleinitial;
                                if (txtlastname != "")
                                    contact.NameInfo.Surname = txtlastname;
                                if (txtWstreet != "")
                                    contact.PhysicalAddresses.WorkAddress.Street = txtWstreet;
                                if (txtWCity != "")
                                    contact.PhysicalAddresses.WorkAddress.City = txtWCity;
                                if (txtWState != "")
                                    contact.PhysicalAddresses.WorkAddress.StateOrProvince = txtWState;
                                if (txthStreet != "")
                                    contact.PhysicalAddresses.HomeAddress.Street = txthStreet;
                                if (txthCity != "")
                                    contact.PhysicalAddresses.HomeAddress.City = txthCity;
                                if (txthState != "")
                                    contact.PhysicalAddresses.HomeAddress.StateOrProvince = txthState;
                                // Assigned after txtFullName, so a non-empty txtfirstname replaces
                                // the given name set from the full name.
                                if (txtfirstname != "")
                                    contact.NameInfo.GivenName = txtfirstname;
                                // Written after txtMiddleinitial, so a non-empty txtCInitial
                                // replaces those initials.
                                if (txtCInitial != "")
                                    contact.NameInfo.Initials = txtCInitial;
                                // Written after txtlastname, so a non-empty txtClastname replaces
                                // that surname.
                                if (txtClastname != "")
                                    contact.NameInfo.Surname = txtClastname;
                                // Written after txtAddress, so a non-empty txtHAddress replaces
                                // the home address taken from txtAddress.
                                if (txtHAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtHAddress;

                                if (txtOAddress != "")
                                    contact.PhysicalAddresses.OtherAddress.Address = txtOAddress;
                                if (txtWAddress != "")
                                    contact.PhysicalAddresses.WorkAddress.Address = txtWAddress;
                                // Comes after the txtNotes assignment, so a non-empty body
                                // replaces the notes text as the contact body.
                                if (body != "")
                                    contact.Body = body;
                                // Only documents that report embedded objects are scanned. Every
                                // item whose name equals the piece at 1764 is handled, and Equals
                                // is an ordinal, case-sensitive comparison.
                                if (document.HasEmbedded == true)
                                {
                                    // The item list comes back as an object array, and each
                                    // element is treated as a NotesItem in the foreach.
                                    object[] items = (object[])document.Items;
                                    foreach (Domino.NotesItem item in items)
                                    {
                                        if (item.Name.Equals(StringTable.StringDecoder.Decode(1764)))
                                        {
                                            object[] itValues = (object[])item.Values;
                                            // Only the first value of the item is used as the
                                            // attachment name, both for the list and for the
                                            // extraction.
                                            txtAttachments = txtAttachments + itValues[0].ToString() + StringTable.StringDecoder.Decode(1778);
                                            // No separator is added between tempPath and the
                                            // number, so the seventh entry uses tempPath followed
                                            // directly by "7". Each entry gets its own folder, so
                                            // files with the same name from different entries do
                                            // not collide.
                                            string attachmentFolder = tempPath + rowCount.ToString();
                                            // CreateDirectory does nothing if the folder already
                                            // exists, so a folder left from an earlier run is
                                            // reused.
                                            Directory.CreateDirectory(attachmentFolder);
                                            // Path.GetFileName keeps only the last component of
                                            // the stored name, so any folder part in it cannot
                                            // steer the file outside attachmentFolder.
                                            string attachmentPath = attachmentFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(itValues[0].ToString());
                                            Domino.NotesEmbeddedObject EmbObj = document.GetAttachment(itValues[0].ToString());
                                            // The extraction sits outside the inner try, so a
                                            // failure here goes to the per-entry catch and this
                                            // entry's contact is not added or saved.
                                            EmbObj.ExtractFile(attachmentPath);
                                            try
                                            {
                                                // The whole file is read into memory. If reading or
                                                // adding fails, only this attachment is dropped and
                                                // the contact is still added.
                                                contact.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                // The contact goes straight into the folder held in lastFolder,
                                // which must be set before the export starts. No file is saved by
                                // this branch.
                                lastFolder.AddMapiMessageItem(contact);
                                // This runs only after the contact was added, so an entry that
                                // failed earlier in the branch leaves the previous count on
                                // screen.
                                statusLabel.Invoke(new MethodInvoker(delegate() { statusLabel.Text = StringTable.StringDecoder.Decode(7068) + rowCount + StringTable.StringDecoder.Decode(7172) + collection.Count; }));
                            }
                            else if (exportFormat == StringTable.StringDecoder.Decode(472))
                            {
                                // The file name prefers the full name and falls back to
                                // txtfirstname. When both are empty the name part is empty and the
                                // path still differs by rowCount.
                                string vFullName = txtFullName;
                                if (vFullName == "")
                                        vFullName = txtfirstname;
                                // RemoveSpecialCharacters is applied before the name becomes part
                                // of a path.
                                vFullName = RemoveSpecialCharacters(vFullName);
                               
                                // The path is exportFolderPath, the piece at 822, the name, the
                                // piece at 1784, rowCount and the piece at 1790. The number keeps
                                // two contacts with the same name from overwriting each other.
                                string contactPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + vFullName + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(1790);
                                // Paths over 250 characters are rebuilt with at most the first 50
                                // characters of the name. A 300-character name is cut to 50, while
                                // a 20-character name stays whole because Math.Min keeps Substring
                                // in range. The folder, number and suffix are kept as they are.
                                if (contactPath.Length > 250)
                                {
                                    contactPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + vFullName.Substring(0, Math.Min(50, vFullName.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(1790);
                                }
                                
                                // Built with the same field-to-property mapping and the same
                                // override order as the contact that is added to lastFolder.
                                Aspose.Email.Mapi.MapiContact contact = new Aspose.Email.Mapi.MapiContact();
                                if (txtAbbreviation != "")
                                    contact.NameInfo.Nickname = txtAbbreviation;
                                if (txtCompanyName != "")
                                    contact.ProfessionalInfo.CompanyName = txtCompanyName;
                                if (txtJobTitle != "")
                                    contact.ProfessionalInfo.Title = txtJobTitle;
                                if (txtDepartment != "")
                                    contact.ProfessionalInfo.DepartmentName = txtDepartment;
                                if (txtAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtAddress;
                                if (txtNotes != "")
                                    contact.Body = txtNotes;
                                if (txtspouse != "")
                                    contact.PersonalInfo.SpouseName = txtspouse;
                                if (txtchildren != "")
                                    contact.PersonalInfo.Children = txtchildren.Split(',');
                                if (txtBusinessPhone != "")
                                    contact.Telephones.BusinessTelephoneNumber = txtBusinessPhone;
                                if (txtBusinessFax != "")
                                    contact.ElectronicAddresses.BusinessFax.FaxNumber = txtBusinessFax;
                                if (txtcario != "")
                                    contact.Telephones.CarTelephoneNumber = txtcario;
                                if (txtbusiness2 != "")
                                    contact.Telephones.Business2TelephoneNumber = txtbusiness2;
                                if (txthphone != "")
                                    contact.Telephones.HomeTelephoneNumber = txthphone;
                                if (txthfax != "")
                                    contact.ElectronicAddresses.HomeFax.FaxNumber = txthfax;
                                if (txtpersonalhomepage != "")
                                    contact.PersonalInfo.PersonalHomePage = txtpersonalhomepage;
                                if (txtWZipCode != "")
                                    contact.PhysicalAddresses.WorkAddress.PostalCode = txtWZipCode;
                                if (txtWCountry != "")
                                    contact.PhysicalAddresses.WorkAddress.Country = txtWCountry;
                                if (txtHomezip != "")
                                    contact.PhysicalAddresses.HomeAddress.PostalCode = txtHomezip;
                                if (txtHomecountry != "")
                                    contact.PhysicalAddresses.HomeAddress.Country = txtHomecountry;
                                if (txtbirthday != "" && DateTime.TryParse(txtbirthday, out DateTime birthday))
                                    contact.Events.Birthday = birthday;
                                if (txtemail != "")
                                    contact.ElectronicAddresses.Email1.DisplayName = txtemail;
                                if (txtemail1answame != "")
                                    contact.ElectronicAddresses.Email1.EmailAddress = txtemail1answame;
                                // As in the folder branch, txtfirstname, txtCInitial, txtClastname
                                // and txtHAddress are assigned after their counterparts and win
                                // when non-empty.
                                if (txtFullName != "")
                                    contact.NameInfo.GivenName = txtFullName;
                                if (txtTDDPhone1 != "")
                                    contact.Telephones.TtyTddPhoneNumber = txtTDDPhone1;
                                if (txtPager != "")
                                    contact.Telephones.PagerTelephoneNumber = txtPager;
                                if (txtanniversary != "" && DateTime.TryParse(txtanniversary, out DateTime anniversary))
                                    contact.Events.WeddingAnniversary = anniversary;
                                if (txtMiddleinitial != "")
                                    contact.NameInfo.Initials = txtMiddleinitial;
                                if (txtlastname != "")
                                    contact.NameInfo.Surname = txtlastname;
                                if (txtWstreet != "")
                                    contact.PhysicalAddresses.WorkAddress.Street = txtWstreet;
                                if (txtWCity != "")
                                    contact.PhysicalAddresses.WorkAddress.City = txtWCity;
                                if (txtWState != "")
                                    contact.PhysicalAddresses.WorkAddress.StateOrProvince = txtWState;
                                if (txthStreet != "")
                                    contact.PhysicalAddresses.HomeAddress.Street = txthStreet;
                                if (txthCity != "")
                                    contact.PhysicalAddresses.HomeAddress.City = txthCity;
                                if (txthState != "")
                                    contact.PhysicalAddresses.HomeAddress.StateOrProvince = txthState;
                                if (txtfirstname != "")
                                    contact.NameInfo.GivenName = txtfirstname;
                                if (txtCInitial != "")
                                    contact.NameInfo.Initials = txtCInitial;
                                if (txtClastname != "")
                                    contact.NameInfo.Surname = txtClastname;
                                if (txtHAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtHAddress;

                                if (txtOAddress != "")
                                    contact.PhysicalAddresses.OtherAddress.Address = txtOAddress;
                                if (txtWAddress != "")
                                    contact.PhysicalAddresses.WorkAddress.Address = txtWAddress;
                                // A non-empty body replaces txtNotes here as well.
                                if (body != "")
                                    contact.Body = body;

                                // Uses the same per-entry temporary folder under tempPath as the
                                // other contact branches, keyed by rowCount.
                                if (document.HasEmbedded == true)
                                {
                                    object[] items = (object[])document.Items;
                                    foreach (Domino.NotesItem item in items)
                                    {
                                        if (item.Name.Equals(StringTable.StringDecoder.Decode(1764)))
                                        {
                                            object[] itValues = (object[])item.Values;
                                            txtAttachments = txtAttachments + itValues[0].ToString() + StringTable.StringDecoder.Decode(1778);
                                            string attachmentFolder = tempPath + rowCount.ToString();
                                            Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath = attachmentFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(itValues[0].ToString());
                                            Domino.NotesEmbeddedObject EmbObj = document.GetAttachment(itValues[0].ToString());
                                            // As before, a failed extraction abandons this entry
                                            // before the MSG file is saved.
                                            EmbObj.ExtractFile(attachmentPath);
                                            try
                                            {
                                                contact.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                // One MSG file per contact at contactPath.
                                contact.Save(contactPath, Aspose.Email.Mapi.ContactSaveFormat.Msg);

                                // Updated only after Save returns, so an entry whose save throws
                                // leaves the status from the previous entry.
                                statusLabel.Invoke(new MethodInvoker(delegate() { statusLabel.Text = StringTable.StringDecoder.Decode(7068) + rowCount.ToString() + StringTable.StringDecoder.Decode(7172) + collection.Count; }));


                            }
                            else if (exportFormat == StringTable.StringDecoder.Decode(590))
                            {
                                // File naming follows the MSG branch, but the path ends with the
                                // piece at 4632 instead of 1790.
                                string vFullName = txtFullName;
                                if (vFullName == "")
                                    vFullName = txtfirstname;
                                vFullName = RemoveSpecialCharacters(vFullName);
                                string contactPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + vFullName + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(4632);

                                // Same shortening rule as the MSG branch: only the name part is
                                // cut, to at most 50 characters.
                                if (contactPath.Length > 250)
                                {
                                    contactPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + vFullName.Substring(0, Math.Min(50, vFullName.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(4632);
                                }

                                // Same mapping as the other contact branches, so a change to one
                                // mapping must be repeated in all three to keep the outputs in
                                // step.
                                Aspose.Email.Mapi.MapiContact contact = new Aspose.Email.Mapi.MapiContact();
                                if (txtAbbreviation != "")
                                    contact.NameInfo.Nickname = txtAbbreviation;
                                if (txtCompanyName != "")
                                    contact.ProfessionalInfo.CompanyName = txtCompanyName;
                                if (txtJobTitle != "")
                                    contact.ProfessionalInfo.Title = txtJobTitle;
                                if (txtDepartment != "")
                                    contact.ProfessionalInfo.DepartmentName = txtDepartment;
                                if (txtAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtAddress;
                                if (txtNotes != "")
                                    contact.Body = txtNotes;
                                if (txtspouse != "")
                                    contact.PersonalInfo.SpouseName = txtspouse;
                                if (txtchildren != "")
                                    contact.PersonalInfo.Children = txtchildren.Split(',');
                                if (txtBusinessPhone != "")
                                    contact.Telephones.BusinessTelephoneNumber = txtBusinessPhone;
                                if (txtBusinessFax != "")
                                    contact.ElectronicAddresses.BusinessFax.FaxNumber = txtBusinessFax;
                                if (txtcario != "")
                                    contact.Telephones.CarTelephoneNumber = txtcario;
                                if (txtbusiness2 != "")
                                    contact.Telephones.Business2TelephoneNumber = txtbusiness2;
                                if (txthphone != "")
                                    contact.Telephones.HomeTelephoneNumber = txthphone;
                                if (txthfax != "")
                                    contact.ElectronicAddresses.HomeFax.FaxNumber = txthfax;
                                if (txtpersonalhomepage != "")
                                    contact.PersonalInfo.PersonalHomePage = txtpersonalhomepage;
                                if (txtWZipCode != "")
                                    contact.PhysicalAddresses.WorkAddress.PostalCode = txtWZipCode;
                                if (txtWCountry != "")
                                    contact.PhysicalAddresses.WorkAddress.Country = txtWCountry;
                                if (txtHomezip != "")
                                    contact.PhysicalAddresses.HomeAddress.PostalCode = txtHomezip;
                                if (txtHomecountry != "")
                                    contact.PhysicalAddresses.HomeAddress.Country = txtHomecountry;
                                if (txtbirthday != "" && DateTime.TryParse(txtbirthday, out DateTime birthday))
                                    contact.Events.Birthday = birthday;
                                if (txtemail != "")
                                    contact.ElectronicAddresses.Email1.DisplayName = txtemail;
                                if (txtemail1answame != "")
                                    contact.ElectronicAddresses.Email1.EmailAddress = txtemail1answame;
                                if (txtFullName != "")
                                    contact.NameInfo.GivenName = txtFullName;
                                if (txtTDDPhone1 != "")
                                    contact.Telephones.TtyTddPhoneNumber = txtTDDPhone1;
                                if (txtPager != "")
                                    contact.Telephones.PagerTelephoneNumber = txtPager;
                                if (txtanniversary != "" && DateTime.TryParse(txtanniversary, out DateTime anniversary))
                                    contact.Events.WeddingAnniversary = anniversary;
                                if (txtMiddleinitial != "")
                                    contact.NameInfo.Initials = txtMiddleinitial;
                                if (txtlastname != "")
                                    contact.NameInfo.Surname = txtlastname;
                                if (txtWstreet != "")
                                    contact.PhysicalAddresses.WorkAddress.Street = txtWstreet;
                                if (txtWCity != "")
                                    contact.PhysicalAddresses.WorkAddress.City = txtWCity;
                                if (txtWState != "")
                                    contact.PhysicalAddresses.WorkAddress.StateOrProvince = txtWState;
                                if (txthStreet != "")
                                    contact.PhysicalAddresses.HomeAddress.Street = txthStreet;
                                if (txthCity != "")
                                    contact.PhysicalAddresses.HomeAddress.City = txthCity;
                                if (txthState != "")
                                    contact.PhysicalAddresses.HomeAddress.StateOrProvince = txthState;
                                if (txtfirstname != "")
                                    contact.NameInfo.GivenName = txtfirstname;
                                if (txtCInitial != "")
                                    contact.NameInfo.Initials = txtCInitial;
                                if (txtClastname != "")
                                    contact.NameInfo.Surname = txtClastname;
                                if (txtHAddress != "")
                                    contact.PhysicalAddresses.HomeAddress.Address = txtHAddress;

                                if (txtOAddress != "")
                                    contact.PhysicalAddresses.OtherAddress.Address = txtOAddress;
                                if (txtWAddress != "")
                                    contact.PhysicalAddresses.WorkAddress.Address = txtWAddress;
                                if (body != "")
                                    contact.Body = body;

                                // Attachments are added to the contact before it is saved, so
                                // whatever the vCard writer keeps of them is decided by the
                                // library.
                                if (document.HasEmbedded == true)
                                {
                                    object[] items = (object[])document.Items;
                                    foreach (Domino.NotesItem item in items)
                                    {
                                        if (item.Name.Equals(StringTable.StringDecoder.Decode(1764)))
                                        {
                                            object[] itValues = (object[])item.Values;
                                            txtAttachments = txtAttachments + itValues[0].ToString() + StringTable.StringDecoder.Decode(1778);
                                            string attachmentFolder = tempPath + rowCount.ToString();
                                            Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath = attachmentFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(itValues[0].ToString());
                                            Domino.NotesEmbeddedObject EmbObj = document.GetAttachment(itValues[0].ToString());
                                            // A failure here goes to the per-entry catch, and no
                                            // vCard file is written for this entry.
                                            EmbObj.ExtractFile(attachmentPath);
                                            try
                                            {
                                                contact.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                // Writes one vCard file per entry at contactPath, replacing any
                                // file already there with the same name.
                                contact.Save(contactPath, Aspose.Email.Mapi.ContactSaveFormat.VCard);

                                // Like the other branches, the total shown is the full entry count
                                // of the view.
                                statusLabel.Invoke(new MethodInvoker(delegate() { statusLabel.Text = StringTable.StringDecoder.Decode(7068) + rowCount.ToString() + StringTable.StringDecoder.Decode(7172) + collection.Count; }));


                            }
                            // Off the UI thread only the bar value is set, through Invoke. On the
                            // UI thread the bar is set directly and currentProgress in messageList
                            // is refreshed as well. After the third entry the bar reads 3.
                            if (exportProgressBar.InvokeRequired)
                                exportProgressBar.Invoke(new MethodInvoker(delegate
                                {
                                    exportProgressBar.Value = rowCount;
                                }));
                            else
                            {
                                exportProgressBar.Value = rowCount;
                                if (currentProgress != null)
                                {
                                    messageList.RefreshObject(currentProgress);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // MessageBox.Show blocks until the box is closed, so the export pauses
                            // on every failing entry and resumes with the next position.
                            MessageBox.Show(ex.Message);
                        }
                    }
                    // The writer is closed only in the delimited branch, where it was opened.
                    // Closing flushes the rows still held in its buffer.
                    if (exportFormat == StringTable.StringDecoder.Decode(626))
                    {
                        OutputFile.Close();
                    }
                }
            }
            catch (Exception exx)
            {
                // Reports a failure that stopped the whole export, such as a missing view or a
                // file that could not be created.
                MessageBox.Show(exx.Message);
            }
        }
    }
}
