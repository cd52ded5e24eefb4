using System;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Domino;

namespace PelteTor
{
	public partial class ExportNSFOptions : Form
	{
		/// <summary>
		/// Resets the progress record for this view, then sends the view to the exporter that
		/// matches its name.
		/// </summary>
		public void Export_Data(string path)
		{
			string text = path;
			currentProgress = new savingLogProgress();
			currentProgress.mailbox_name = DestinationStoreName;
			currentProgress.folder_path = path;
			currentProgress.loaded_message_count = 0L;
			currentProgress.saved_message_count = 0L;
			// The mail-store format needs the store folder and its subfolder chain first, because
			// the items are later added to lastFolder. Single message files only need the target
			// directory to exist.
			if (exportFormat == StringTable.StringDecoder.Decode(370))
			{
				AddPstFolder(path, string.Empty);
				CreateSubFolderPath(path);
			}
			else
			{
				Directory.CreateDirectory(exportFolderPath);
			}
			// The first matching test wins, so the order matters. Contact views are tested before
			// calendar and task views, and any view that matches no test is exported as mail.
			if (text.IndexOf(StringTable.StringDecoder.Decode(1410)) != -1)
			{
				ExportViewAsContacts(text);
			}
			else if (text.IndexOf(StringTable.StringDecoder.Decode(840)) != -1)
			{
				ExportViewAsCalendars(text);
			}
			else if (text == StringTable.StringDecoder.Decode(1506))
			{
				ExportViewAsCalendars(text);
			}
			else if (text.IndexOf(StringTable.StringDecoder.Decode(1556)) != -1)
			{
				ExportViewAsTasks(text);
			}
			else if (text.IndexOf(StringTable.StringDecoder.Decode(1572)) != -1)
			{
				ExportViewAsTasks(text);
			}
			else
			{
				ExportViewAsMails(text);
			}
		}

		/// <summary>
		/// Exports up to num entries of the view as tasks, either into lastFolder or as one message
		/// file per entry. A failing entry is skipped silently, while a failure outside the
		/// per-entry blocks ends the whole view.
		/// </summary>
		private void ExportViewAsTasks(string path)
		{
			try
			{
				if (database != null)
				{
					int num = 0;
					NotesView view = database.GetView(path);
					NotesViewEntryCollection allEntries = view.AllEntries;
					string text = string.Empty;
					string text2 = string.Empty;
					string text3 = string.Empty;
					string text4 = string.Empty;
					if (SoftwareAs != StringTable.StringDecoder.Decode(662))
					{
						// Unlicensed copies stop after 30 entries. For example, a view of 120
						// entries exports 30, and an empty view exports none. num also bounds the
						// progress bar value and the count shown in the status text.
						num = ((allEntries.Count <= 30) ? allEntries.Count : 30);
					}
					else
					{
						num = allEntries.Count;
					}
					// Adds the progress row to the list once per view, on the UI thread when
					// called from another thread.
					if (exportProgressBar.InvokeRequired)
					{
						exportProgressBar.Invoke((MethodInvoker)AddPendingItemToList);
					}
					else if (currentProgress != null)
					{
						messageList.AddObject(currentProgress);
						messageList.RefreshObject(currentProgress);
						messageList.EnsureVisible(messageList.GetItemCount() - 1);
					}
					// The entry collection is 1-based, so rowCount runs from 1 to num inclusive.
					// It also serves as the progress value, the temp folder suffix and the file
					// name suffix.
					for (int rowCount = 1; rowCount <= num; rowCount++)
					{
						// Cleared for every row so a document without one of these items does not
						// inherit the previous document's value.
						text = string.Empty;
						text2 = string.Empty;
						text3 = string.Empty;
						text4 = string.Empty;
						NotesViewEntry nthEntry = allEntries.GetNthEntry(rowCount);
						NotesDocument document = nthEntry.Document;
						Array array = (Array)document.Items;
						for (int i = 0; i < array.Length; i++)
						{
							NotesItem notesItem = (NotesItem)array.GetValue(i);
							if (notesItem.Name == StringTable.StringDecoder.Decode(1622))
							{
								text = notesItem.Text;
							}
							if (notesItem.Name == StringTable.StringDecoder.Decode(1640))
							{
								text3 = notesItem.Text;
								// The same item fills both the start date and text3.
								text2 = text3;
							}
							if (notesItem.Name == StringTable.StringDecoder.Decode(1670))
							{
								text4 = notesItem.Text;
							}
						}
						if (exportFormat == StringTable.StringDecoder.Decode(370))
						{
							MapiTask mapiTask = new MapiTask();
							if (mapiTask != null)
							{
								try
								{
									mapiTask.Subject = text;
									// A date that fails to parse is left unset and the task is
									// still exported.
									try
									{
										if (text2 != "")
										{
											mapiTask.StartDate = DateTime.Parse(text2);
										}
									}
									catch
									{
									}
									try
									{
										if (text4 != "")
										{
											mapiTask.DueDate = DateTime.Parse(text4);
										}
									}
									catch
									{
									}
									if (document.HasEmbedded)
									{
										// Only items with the attachment name are extracted, and
										// only the first value of each is used as the file name.
										object[] array2 = (object[])document.Items;
										foreach (NotesItem notesItem2 in array2)
										{
											if (notesItem2.Name.Equals(StringTable.StringDecoder.Decode(1764)))
											{
												object[] values = (object[])notesItem2.Values;
												// Each row gets its own temp folder, so same-named
												// attachments of different entries do not overwrite
												// each other. Within one entry, a repeated name
												// still replaces the earlier file.
												string text7 = tempPath + rowCount;
												Directory.CreateDirectory(text7);
												string text8 = text7 + StringTable.StringDecoder.Decode(822) + Path.GetFileName(values[0].ToString());
												document.GetAttachment(values[0].ToString()).ExtractFile(text8);
												try
												{
													// A failed read only drops this attachment; the task
													// is still added.
													mapiTask.Attachments.Add(text8, File.ReadAllBytes(text8));
												}
												catch
												{
												}
											}
										}
									}
									// lastFolder must already point at the target folder set up by
									// Export_Data.
									lastFolder.AddMapiMessageItem(mapiTask);
								}
								catch
								{
								}
							}
							// Invoke runs the update on the UI thread whether or not this method
							// is on it.
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + num.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						else if (exportFormat == StringTable.StringDecoder.Decode(472))
						{
							string subject = text;
							if (subject == string.Empty)
							{
								subject = text;
							}
							subject = RemoveSpecialCharacters(subject);
							// The row number in the name keeps entries with equal subjects from
							// overwriting each other's files.
							string msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							// Long paths are rebuilt with the subject cut to its first 50
							// characters to stay under the 250-character limit.
							if (msgpath.Length > 250)
							{
								msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject.Substring(0, Math.Min(50, subject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							}
							MapiTask mapiTask2 = new MapiTask();
							if (mapiTask2 != null)
							{
								try
								{
									mapiTask2.Subject = text;
									try
									{
										if (text2 != "")
										{
											mapiTask2.StartDate = DateTime.Parse(text2);
										}
									}
									catch
									{
									}
									try
									{
										if (text4 != "")
										{
											mapiTask2.DueDate = DateTime.Parse(text4);
										}
									}
									catch
									{
									}
									if (document.HasEmbedded)
									{
										object[] array3 = (object[])document.Items;
										foreach (NotesItem notesItem3 in array3)
										{
											if (notesItem3.Name.Equals(StringTable.StringDecoder.Decode(1764)))
											{
												object[] values2 = (object[])notesItem3.Values;
												string text9 = tempPath + rowCount;
												Directory.CreateDirectory(text9);
												string text10 = text9 + StringTable.StringDecoder.Decode(822) + Path.GetFileName(values2[0].ToString());
												document.GetAttachment(values2[0].ToString()).ExtractFile(text10);
												try
												{
													mapiTask2.Attachments.Add(text10, File.ReadAllBytes(text10));
												}
												catch
												{
												}
											}
										}
									}
									mapiTask2.Save(msgpath, TaskSaveFormat.Msg);
								}
								catch
								{
								}
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + num.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						// The list row is refreshed here only when already on the UI thread; the
						// invoked branch updates the bar alone.
						if (exportProgressBar.InvokeRequired)
						{
							exportProgressBar.Invoke((MethodInvoker)delegate
							{
								exportProgressBar.Value = rowCount;
							});
						}
						else
						{
							exportProgressBar.Value = rowCount;
							if (currentProgress != null)
							{
								messageList.RefreshObject(currentProgress);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any uncaught failure stops the rest of this view and shows only the message
				// text.
				MessageBox.Show(ex.Message.ToString());
			}
		}

		/// <summary>
		/// Exports up to num entries of the view as appointments, with the same limits, naming and
		/// attachment handling as the task export.
		/// </summary>
		private void ExportViewAsCalendars(string path)
		{
			try
			{
				if (database != null)
				{
					int num = 0;
					NotesView view = database.GetView(path);
					NotesViewEntryCollection allEntries = view.AllEntries;
					string text = string.Empty;
					string text2 = string.Empty;
					string text3 = string.Empty;
					string text6 = string.Empty;
					string text7 = string.Empty;
					if (SoftwareAs != StringTable.StringDecoder.Decode(662))
					{
						// Unlicensed copies export at most 30 entries per view.
						num = ((allEntries.Count <= 30) ? allEntries.Count : 30);
					}
					else
					{
						num = allEntries.Count;
					}
					if (exportProgressBar.InvokeRequired)
					{
						exportProgressBar.Invoke((MethodInvoker)AppendPendingItemAndScroll);
					}
					else if (currentProgress != null)
					{
						messageList.AddObject(currentProgress);
						messageList.RefreshObject(currentProgress);
						messageList.EnsureVisible(messageList.GetItemCount() - 1);
					}
					// Entries are fetched by 1-based position, up to num.
					for (int rowCount = 1; rowCount <= num; rowCount++)
					{
						NotesViewEntry nthEntry = allEntries.GetNthEntry(rowCount);
						NotesDocument document = nthEntry.Document;
						// Each field takes only the first value of its item.
						text7 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1752)));
						text3 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1602)));
						text = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1622)));
						text2 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1640)));
						text6 = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1802)));
						if (exportFormat == StringTable.StringDecoder.Decode(370))
						{
							MapiCalendar mapiCalendar = new MapiCalendar();
							try
							{
								mapiCalendar.Subject = text;
								mapiCalendar.Location = text3;
								mapiCalendar.Body = text7;
								try
								{
									// Empty or unparsable times leave the date unset without
									// dropping the appointment.
									if (text2 != "")
									{
										mapiCalendar.StartDate = DateTime.Parse(text2);
									}
								}
								catch
								{
								}
								try
								{
									if (text6 != "")
									{
										mapiCalendar.EndDate = DateTime.Parse(text6);
									}
								}
								catch
								{
								}
								if (document.HasEmbedded)
								{
									object[] array = (object[])document.Items;
									foreach (NotesItem notesItem in array)
									{
										if (notesItem.Name.Equals(StringTable.StringDecoder.Decode(1764)))
										{
											object[] values = (object[])notesItem.Values;
											// A per-row temp folder keeps attachments of different
											// entries apart.
											string text8 = tempPath + rowCount;
											Directory.CreateDirectory(text8);
											string text9 = text8 + StringTable.StringDecoder.Decode(822) + Path.GetFileName(values[0].ToString());
											document.GetAttachment(values[0].ToString()).ExtractFile(text9);
											try
											{
												mapiCalendar.Attachments.Add(text9, File.ReadAllBytes(text9));
											}
											catch
											{
											}
										}
									}
								}
								// The appointment goes into the folder prepared by Export_Data.
								lastFolder.AddMapiMessageItem(mapiCalendar);
							}
							catch
							{
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + num.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						else if (exportFormat == StringTable.StringDecoder.Decode(472))
						{
							string subject = text;
							if (subject == string.Empty)
							{
								subject = text;
							}
							subject = RemoveSpecialCharacters(subject);
							// The row number keeps files of equal subjects distinct.
							string msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							// Over 250 characters, the subject is cut to 50 characters.
							if (msgpath.Length > 250)
							{
								msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject.Substring(0, Math.Min(50, subject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							}
							MapiCalendar mapiCalendar2 = new MapiCalendar();
							try
							{
								mapiCalendar2.Subject = text;
								mapiCalendar2.Location = text3;
								mapiCalendar2.Body = text7;
								try
								{
									if (text2 != "")
									{
										mapiCalendar2.StartDate = DateTime.Parse(text2);
									}
								}
								catch
								{
								}
								try
								{
									if (text6 != "")
									{
										mapiCalendar2.EndDate = DateTime.Parse(text6);
									}
								}
								catch
								{
								}
								if (document.HasEmbedded)
								{
									object[] array2 = (object[])document.Items;
									foreach (NotesItem notesItem2 in array2)
									{
										if (notesItem2.Name.Equals(StringTable.StringDecoder.Decode(1764)))
										{
											object[] values2 = (object[])notesItem2.Values;
											string text10 = tempPath + rowCount;
											Directory.CreateDirectory(text10);
											string text11 = text10 + StringTable.StringDecoder.Decode(822) + Path.GetFileName(values2[0].ToString());
											document.GetAttachment(values2[0].ToString()).ExtractFile(text11);
											try
											{
												mapiCalendar2.Attachments.Add(text11, File.ReadAllBytes(text11));
											}
											catch
											{
											}
										}
									}
								}
								// Any failure while building or saving skips only this entry.
								mapiCalendar2.Save(msgpath, AppointmentSaveFormat.Msg);
							}
							catch
							{
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + num.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						if (exportProgressBar.InvokeRequired)
						{
							exportProgressBar.Invoke((MethodInvoker)delegate
							{
								exportProgressBar.Value = rowCount;
							});
						}
						else
						{
							exportProgressBar.Value = rowCount;
							if (currentProgress != null)
							{
								messageList.RefreshObject(currentProgress);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message.ToString());
			}
		}
	}
}
