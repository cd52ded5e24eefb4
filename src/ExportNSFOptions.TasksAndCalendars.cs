/*
 * Exports one Notes view from database, choosing a contact, calendar, task or mail exporter by the
 * view's name. The task and calendar exporters read each document's subject, date and other items
 * and fill an Aspose MapiTask or MapiCalendar. Depending on exportFormat, each item is either
 * added to lastFolder or saved as its own file under exportFolderPath. Export_Data has to run
 * first: it creates currentProgress, which the exporters add to messageList and refresh, and it
 * prepares the destination. Both exporters cap the row count the same way, extract attachments
 * into per-row folders under tempPath, and report progress through statusLabel and
 * exportProgressBar.
 */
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
		/// Resets progress tracking for one view, prepares the destination, then dispatches on the
		/// view name.
		/// </summary>
		public void Export_Data(string path)
		{
			// A fresh savingLogProgress per view starts with zero loaded and saved counts; the
			// exporters add this object to messageList.
			currentProgress = new savingLogProgress();
			currentProgress.mailbox_name = DestinationStoreName;
			currentProgress.folder_path = path;
			currentProgress.loaded_message_count = 0L;
			currentProgress.saved_message_count = 0L;
			// In the folder-based format, a folder named after the view path is added and its
			// sub-folder path is built before any item is exported. Every other format only needs
			// the target directory on disk.
			if (exportFormat == StringTable.StringDecoder.Decode(370))
			{
				AddPstFolder(path, string.Empty);
				CreateSubFolderPath(path);
			}
			else
			{
				// Directory.CreateDirectory does nothing when the directory already exists, so
				// exporting several views into one folder is fine.
				Directory.CreateDirectory(exportFolderPath);
			}
			// The tests are substring matches checked in order, and the first one that matches
			// wins. A view name containing both the contact text and the calendar text therefore
			// goes to contacts.
			if (path.IndexOf(StringTable.StringDecoder.Decode(1410)) != -1)
			{
				ExportViewAsContacts(path);
			}
			else if (path.IndexOf(StringTable.StringDecoder.Decode(840)) != -1)
			{
				ExportViewAsCalendars(path);
			}
			else if (path == StringTable.StringDecoder.Decode(1506))
			{
				// Unlike its neighbours, this branch needs the whole path to equal the decoded
				// name, not just contain it.
				ExportViewAsCalendars(path);
			}
			else if (path.IndexOf(StringTable.StringDecoder.Decode(1556)) != -1)
			{
				ExportViewAsTasks(path);
			}
			else if (path.IndexOf(StringTable.StringDecoder.Decode(1572)) != -1)
			{
				ExportViewAsTasks(path);
			}
			else
			{
				// Any view name that matches none of the tests is exported as mail.
				ExportViewAsMails(path);
			}
		}

		/// <summary>
		/// Exports up to exportCount entries of the view as tasks, either into lastFolder or as one message
		/// file per entry. A failing entry is skipped silently, while a failure outside the
		/// per-entry blocks ends the whole view.
		/// </summary>
		private void ExportViewAsTasks(string viewName)
		{
			// Any exception not caught per entry, such as a failing GetView or a failing entry
			// fetch, lands in the outer catch.
			try
			{
				if (database != null)
				{
					int exportCount = 0;
					NotesView view = database.GetView(viewName);
					NotesViewEntryCollection allEntries = view.AllEntries;
					string subjectText = string.Empty;
					string startDateText = string.Empty;
					string dueDateText = string.Empty;
					if (SoftwareAs != StringTable.StringDecoder.Decode(662))
					{
						// Unlicensed copies stop after 30 entries. For example, a view of 120
						// entries exports 30, and an empty view exports none. exportCount also bounds the
						// progress bar value and the count shown in the status text.
						exportCount = ((allEntries.Count <= 30) ? allEntries.Count : 30);
					}
					else
					{
						// Without the cap, every entry in the view is exported, so exportCount
						// equals allEntries.Count.
						exportCount = allEntries.Count;
					}
					// From a worker thread the pending-item setup is marshalled to the UI thread.
					// Otherwise currentProgress is added to the list directly and scrolled into
					// view.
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
					// The entry collection is 1-based, so rowCount runs from 1 to exportCount inclusive.
					// It also serves as the progress value, the temp folder suffix and the file
					// name suffix.
					for (int rowCount = 1; rowCount <= exportCount; rowCount++)
					{
						// Resetting per row means a document without a start or due item gets no
						// date, instead of inheriting the previous row's value.
						subjectText = string.Empty;
						startDateText = string.Empty;
						dueDateText = string.Empty;
						NotesViewEntry entry = allEntries.GetNthEntry(rowCount);
						NotesDocument document = entry.Document;
						// Each item of the document is checked against three names. If a name
						// occurs more than once, the last item's Text wins.
						Array items = (Array)document.Items;
						for (int i = 0; i < items.Length; i++)
						{
							NotesItem notesItem = (NotesItem)items.GetValue(i);
							if (notesItem.Name == StringTable.StringDecoder.Decode(1622))
							{
								subjectText = notesItem.Text;
							}
							if (notesItem.Name == StringTable.StringDecoder.Decode(1640))
							{
								startDateText = notesItem.Text;
							}
							if (notesItem.Name == StringTable.StringDecoder.Decode(1670))
							{
								dueDateText = notesItem.Text;
							}
						}
						// exportFormat picks the destination. This branch appends to lastFolder,
						// while the next one writes a separate file per entry.
						if (exportFormat == StringTable.StringDecoder.Decode(370))
						{
							MapiTask mapiTask = new MapiTask();
							if (mapiTask != null)
							{
								try
								{
									mapiTask.Subject = subjectText;
									// Each date is parsed in its own try, so unparsable text just
									// leaves that date unset and the task is still stored with its
									// subject.
									try
									{
										if (startDateText != "")
										{
											mapiTask.StartDate = DateTime.Parse(startDateText);
										}
									}
									catch
									{
									}
									try
									{
										if (dueDateText != "")
										{
											mapiTask.DueDate = DateTime.Parse(dueDateText);
										}
									}
									catch
									{
									}
									// For every item with the attachment name, only the first
									// value is used as the file name, and the file is extracted to
									// disk so its bytes can be read back.
									if (document.HasEmbedded)
									{
										object[] documentItems = (object[])document.Items;
										foreach (NotesItem notesItem in documentItems)
										{
											if (notesItem.Name.Equals(StringTable.StringDecoder.Decode(1764)))
											{
												object[] attachmentNames = (object[])notesItem.Values;
												// The row number is appended straight to tempPath,
												// giving rows their own folders. For row 3 the
												// folder is tempPath followed by "3", so same-named
												// attachments of different rows do not collide.
												string rowTempFolder = tempPath + rowCount;
												Directory.CreateDirectory(rowTempFolder);
												string attachmentPath = rowTempFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(attachmentNames[0].ToString());
												// ExtractFile sits outside the inner try. If it
												// throws, the outer catch skips
												// lastFolder.AddMapiMessageItem, and the whole task
												// is lost for this row.
												document.GetAttachment(attachmentNames[0].ToString()).ExtractFile(attachmentPath);
												try
												{
													mapiTask.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
												}
												catch
												{
												}
											}
										}
									}
									// Only reached when nothing above threw, so a task is added at
									// most once per row.
									lastFolder.AddMapiMessageItem(mapiTask);
								}
								catch
								{
								}
							}
							// Invoke marshals the label update to the UI thread, and rowCount and
							// exportCount show the position within the capped count.
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + exportCount.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						else if (exportFormat == StringTable.StringDecoder.Decode(472))
						{
							string subject = subjectText;
							if (subject == string.Empty)
							{
								subject = subjectText;
							}
							// Special characters are removed from the subject before it is used as
							// a file name. An empty subject still gives a valid name, because the
							// row suffix is added.
							subject = RemoveSpecialCharacters(subject);
							// The rowCount suffix keeps file names unique within the view, even
							// when several entries share a subject.
							string msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							// When the full path exceeds 250 characters, it is rebuilt with only
							// the first 50 characters of the subject. For example, a 300-character
							// subject shrinks to 50, while the folder and suffix stay unchanged.
							if (msgpath.Length > 250)
							{
								msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject.Substring(0, Math.Min(50, subject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							}
							MapiTask mapiTask = new MapiTask();
							if (mapiTask != null)
							{
								try
								{
									mapiTask.Subject = subjectText;
									try
									{
										if (startDateText != "")
										{
											mapiTask.StartDate = DateTime.Parse(startDateText);
										}
									}
									catch
									{
									}
									try
									{
										if (dueDateText != "")
										{
											mapiTask.DueDate = DateTime.Parse(dueDateText);
										}
									}
									catch
									{
									}
									if (document.HasEmbedded)
									{
										object[] documentItems = (object[])document.Items;
										foreach (NotesItem notesItem in documentItems)
										{
											if (notesItem.Name.Equals(StringTable.StringDecoder.Decode(1764)))
											{
												object[] attachmentNames = (object[])notesItem.Values;
												string rowTempFolder = tempPath + rowCount;
												Directory.CreateDirectory(rowTempFolder);
												string attachmentPath = rowTempFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(attachmentNames[0].ToString());
												document.GetAttachment(attachmentNames[0].ToString()).ExtractFile(attachmentPath);
												try
												{
													mapiTask.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
												}
												catch
												{
												}
											}
										}
									}
									// Writes the task as a message file at msgpath. A failure here
									// is swallowed, and the loop moves on to the next row.
									mapiTask.Save(msgpath, TaskSaveFormat.Msg);
								}
								catch
								{
								}
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + exportCount.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						// The progress bar value follows rowCount, so it reaches exportCount on
						// the last row. The list entry is refreshed only when already on the UI
						// thread.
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
				// Rows finished before the error stay in lastFolder or on disk, and the remaining
				// rows of this view are not exported.
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Exports up to exportCount entries of the view as appointments, with the same limits, naming and
		/// attachment handling as the task export.
		/// </summary>
		private void ExportViewAsCalendars(string viewName)
		{
			// Follows the same outer error handling as the task export: a failure outside the
			// per-entry try shows a message and ends the view.
			try
			{
				if (database != null)
				{
					int exportCount = 0;
					NotesView view = database.GetView(viewName);
					NotesViewEntryCollection allEntries = view.AllEntries;
					string subjectText = string.Empty;
					string startDateText = string.Empty;
					string locationText = string.Empty;
					string endDateText = string.Empty;
					string bodyText = string.Empty;
					if (SoftwareAs != StringTable.StringDecoder.Decode(662))
					{
						exportCount = ((allEntries.Count <= 30) ? allEntries.Count : 30);
					}
					else
					{
						exportCount = allEntries.Count;
					}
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
					// Entries are fetched by 1-based position, up to exportCount.
					for (int rowCount = 1; rowCount <= exportCount; rowCount++)
					{
						NotesViewEntry entry = allEntries.GetNthEntry(rowCount);
						NotesDocument document = entry.Document;
						// Unlike the task export, named items are looked up directly instead of by
						// scanning document.Items. All five fields are reassigned every row, so no
						// value carries over between documents.
						bodyText = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1752)));
						locationText = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1602)));
						subjectText = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1622)));
						startDateText = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1640)));
						endDateText = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(1802)));
						// Same split by exportFormat as for tasks, with appointments in place of
						// tasks.
						if (exportFormat == StringTable.StringDecoder.Decode(370))
						{
							MapiCalendar mapiCalendar = new MapiCalendar();
							try
							{
								mapiCalendar.Subject = subjectText;
								mapiCalendar.Location = locationText;
								mapiCalendar.Body = bodyText;
								try
								{
									if (startDateText != "")
									{
										mapiCalendar.StartDate = DateTime.Parse(startDateText);
									}
								}
								catch
								{
								}
								try
								{
									if (endDateText != "")
									{
										mapiCalendar.EndDate = DateTime.Parse(endDateText);
									}
								}
								catch
								{
								}
								// As with tasks, an ExtractFile failure escapes to the surrounding
								// catch, and the appointment for this row is then neither added
								// nor saved.
								if (document.HasEmbedded)
								{
									object[] documentItems = (object[])document.Items;
									foreach (NotesItem notesItem in documentItems)
									{
										if (notesItem.Name.Equals(StringTable.StringDecoder.Decode(1764)))
										{
											object[] attachmentNames = (object[])notesItem.Values;
											string rowTempFolder = tempPath + rowCount;
											Directory.CreateDirectory(rowTempFolder);
											string attachmentPath = rowTempFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(attachmentNames[0].ToString());
											document.GetAttachment(attachmentNames[0].ToString()).ExtractFile(attachmentPath);
											try
											{
												mapiCalendar.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
											}
											catch
											{
											}
										}
									}
								}
								// Only reached when every earlier step for this row succeeded.
								lastFolder.AddMapiMessageItem(mapiCalendar);
							}
							catch
							{
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + exportCount.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						else if (exportFormat == StringTable.StringDecoder.Decode(472))
						{
							string subject = subjectText;
							if (subject == string.Empty)
							{
								subject = subjectText;
							}
							subject = RemoveSpecialCharacters(subject);
							// Same naming rule as the task export: a cleaned subject plus the row
							// suffix, with the subject cut to 50 characters once the path passes
							// 250.
							string msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							if (msgpath.Length > 250)
							{
								msgpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + subject.Substring(0, Math.Min(50, subject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount + StringTable.StringDecoder.Decode(1790);
							}
							MapiCalendar mapiCalendar = new MapiCalendar();
							try
							{
								mapiCalendar.Subject = subjectText;
								mapiCalendar.Location = locationText;
								mapiCalendar.Body = bodyText;
								try
								{
									if (startDateText != "")
									{
										mapiCalendar.StartDate = DateTime.Parse(startDateText);
									}
								}
								catch
								{
								}
								try
								{
									if (endDateText != "")
									{
										mapiCalendar.EndDate = DateTime.Parse(endDateText);
									}
								}
								catch
								{
								}
								if (document.HasEmbedded)
								{
									object[] documentItems = (object[])document.Items;
									foreach (NotesItem notesItem in documentItems)
									{
										if (notesItem.Name.Equals(StringTable.StringDecoder.Decode(1764)))
										{
											object[] attachmentNames = (object[])notesItem.Values;
											string rowTempFolder = tempPath + rowCount;
											Directory.CreateDirectory(rowTempFolder);
											string attachmentPath = rowTempFolder + StringTable.StringDecoder.Decode(822) + Path.GetFileName(attachmentNames[0].ToString());
											document.GetAttachment(attachmentNames[0].ToString()).ExtractFile(attachmentPath);
											try
											{
												mapiCalendar.Attachments.Add(attachmentPath, File.ReadAllBytes(attachmentPath));
											}
											catch
											{
											}
										}
									}
								}
								// Saves the appointment in the message format. Errors are
								// swallowed, so a row that fails to save leaves no file behind.
								mapiCalendar.Save(msgpath, AppointmentSaveFormat.Msg);
							}
							catch
							{
							}
							statusLabel.Invoke((MethodInvoker)delegate
							{
								statusLabel.Text = "Exporting [" + rowCount.ToString() + " / " + exportCount.ToString() + StringTable.StringDecoder.Decode(158);
							});
						}
						// Progress is reported for every row, whichever format was used and
						// whether or not the row succeeded.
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
				// Shows only the exception message. Rows saved before the failure are kept.
				MessageBox.Show(ex.Message);
			}
		}
	}
}
