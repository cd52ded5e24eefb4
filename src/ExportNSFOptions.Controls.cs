/*
 * Builds and lays out the export dialog's controls, wires their events to the form's handlers, and
 * supplies small helpers that enable or disable controls, turn the size-limit text into bytes and
 * report progress. A pending item in currentProgress is added to the virtual-mode list and
 * refreshed as work goes on. ProgressContext pairs a row count and a shared subject holder with
 * the form, so its methods can write the status text, progress value and list refreshes from those
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Paravit;

namespace PelteTor
{
	public partial class ExportNSFOptions : Form
	{
		/// <summary>
		/// Layout of the group box, the list and the form is suspended before the settings and
		/// resumed after them, so it is computed once rather than on every property change.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportNSFOptions));
			folderPathTextBox = new TextBox();
			sizeLimitTextBox = new TextBox();
			splitBySizeCheckBox = new CheckBox();
			optionsGroupBox = new GroupBox();
			browseButton = new Button();
			helpLinkLabel = new LinkLabel();
			exportProgressBar = new ProgressBar();
			statusLabel = new Label();
			folderBrowserDialog = new FolderBrowserDialog();
			linkLabel = new LinkLabel();
			cancelButton = new Button();
			exportButton = new Button();
			formatComboBox = new ComboBox();
			headerLabel = new Label();
			folderLabel = new Label();
			messageList = new FastObjectListView();
			nameColumn = new OLVColumn();
			fromColumn = new OLVColumn();
			dateColumn = new OLVColumn();
			pathLabel = new Label();
			optionsGroupBox.SuspendLayout();
			((ISupportInitialize)messageList).BeginInit();
			SuspendLayout();
			folderPathTextBox.Enabled = false;
			folderPathTextBox.Location = new Point(11, 20);
			folderPathTextBox.Name = StringTable.StringDecoder.Decode(12134);
			folderPathTextBox.Size = new Size(444, 20);
			folderPathTextBox.TabIndex = 5;
			sizeLimitTextBox.Location = new Point(115, 168);
			sizeLimitTextBox.Name = StringTable.StringDecoder.Decode(12154);
			sizeLimitTextBox.Size = new Size(58, 20);
			sizeLimitTextBox.TabIndex = 5;
			sizeLimitTextBox.TextChanged += OnSizeLimitTextChanged;
			splitBySizeCheckBox.AutoSize = true;
			splitBySizeCheckBox.BackColor = Color.Transparent;
			splitBySizeCheckBox.Location = new Point(11, 171);
			splitBySizeCheckBox.Name = StringTable.StringDecoder.Decode(12182);
			splitBySizeCheckBox.Size = new Size(98, 17);
			splitBySizeCheckBox.TabIndex = 4;
			splitBySizeCheckBox.Text = StringTable.StringDecoder.Decode(12196);
			splitBySizeCheckBox.UseVisualStyleBackColor = false;
			optionsGroupBox.BackColor = Color.Transparent;
			optionsGroupBox.Controls.Add(browseButton);
			optionsGroupBox.Controls.Add(folderPathTextBox);
			optionsGroupBox.Location = new Point(12, 58);
			optionsGroupBox.Name = StringTable.StringDecoder.Decode(12230);
			optionsGroupBox.Size = new Size(561, 56);
			optionsGroupBox.TabIndex = 12;
			optionsGroupBox.TabStop = false;
			browseButton.ImageAlign = ContentAlignment.MiddleLeft;
			browseButton.Location = new Point(462, 16);
			browseButton.Name = StringTable.StringDecoder.Decode(12252);
			browseButton.Size = new Size(87, 28);
			browseButton.TabIndex = 6;
			browseButton.Text = StringTable.StringDecoder.Decode(12270);
			browseButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			browseButton.UseVisualStyleBackColor = true;
			browseButton.Click += OnBrowseClicked;
			helpLinkLabel.AutoSize = true;
			helpLinkLabel.BackColor = Color.Transparent;
			helpLinkLabel.Font = new Font(StringTable.StringDecoder.Decode(12286), 12.25f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
			helpLinkLabel.LinkBehavior = LinkBehavior.NeverUnderline;
			helpLinkLabel.Location = new Point(9, 38);
			helpLinkLabel.Name = StringTable.StringDecoder.Decode(12330);
			helpLinkLabel.Size = new Size(146, 16);
			helpLinkLabel.TabIndex = 13;
			helpLinkLabel.TabStop = true;
			helpLinkLabel.Text = StringTable.StringDecoder.Decode(12354);
			exportProgressBar.Location = new Point(13, 508);
			exportProgressBar.Name = StringTable.StringDecoder.Decode(12404);
			exportProgressBar.Size = new Size(561, 18);
			exportProgressBar.TabIndex = 17;
			statusLabel.BackColor = Color.Transparent;
			statusLabel.Font = new Font(StringTable.StringDecoder.Decode(12432), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			statusLabel.Location = new Point(9, 484);
			statusLabel.Name = StringTable.StringDecoder.Decode(12444);
			statusLabel.Size = new Size(459, 21);
			statusLabel.TabIndex = 18;
			statusLabel.Text = StringTable.StringDecoder.Decode(12460);
			linkLabel.AutoSize = true;
			linkLabel.BackColor = Color.Transparent;
			linkLabel.Font = new Font(StringTable.StringDecoder.Decode(12286), 12.25f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
			linkLabel.LinkBehavior = LinkBehavior.NeverUnderline;
			linkLabel.Location = new Point(9, 120);
			linkLabel.Name = StringTable.StringDecoder.Decode(12492);
			linkLabel.Size = new Size(89, 16);
			linkLabel.TabIndex = 19;
			linkLabel.TabStop = true;
			linkLabel.Text = StringTable.StringDecoder.Decode(12516);
			cancelButton.ImageAlign = ContentAlignment.MiddleLeft;
			cancelButton.Location = new Point(301, 532);
			cancelButton.Name = StringTable.StringDecoder.Decode(12544);
			cancelButton.Size = new Size(85, 32);
			cancelButton.TabIndex = 15;
			cancelButton.Text = StringTable.StringDecoder.Decode(12562);
			cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelConfirmClicked;
			exportButton.ImageAlign = ContentAlignment.MiddleLeft;
			exportButton.Location = new Point(175, 532);
			exportButton.Name = StringTable.StringDecoder.Decode(12578);
			exportButton.Size = new Size(120, 32);
			exportButton.TabIndex = 14;
			exportButton.Text = StringTable.StringDecoder.Decode(636);
			exportButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			exportButton.UseVisualStyleBackColor = true;
			exportButton.Click += OnExportButtonClick;
			formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			formatComboBox.FormattingEnabled = true;
			formatComboBox.Items.AddRange(new object[]
			{
				StringTable.StringDecoder.Decode(344),
				StringTable.StringDecoder.Decode(380),
				StringTable.StringDecoder.Decode(420),
				StringTable.StringDecoder.Decode(446),
				StringTable.StringDecoder.Decode(482),
				StringTable.StringDecoder.Decode(520),
				StringTable.StringDecoder.Decode(560),
				StringTable.StringDecoder.Decode(600)
			});
			formatComboBox.Location = new Point(8, 139);
			formatComboBox.Name = StringTable.StringDecoder.Decode(12596);
			formatComboBox.Size = new Size(565, 21);
			formatComboBox.TabIndex = 23;
			formatComboBox.SelectedIndexChanged += OnFormatSelectionChanged;
			headerLabel.AutoSize = true;
			headerLabel.BackColor = Color.Transparent;
			headerLabel.Font = new Font(StringTable.StringDecoder.Decode(12618), 12.25f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
			headerLabel.Location = new Point(9, 459);
			headerLabel.Name = StringTable.StringDecoder.Decode(12636);
			headerLabel.Size = new Size(186, 16);
			headerLabel.TabIndex = 26;
			headerLabel.Text = StringTable.StringDecoder.Decode(12652);
			folderLabel.AutoSize = true;
			folderLabel.BackColor = Color.Transparent;
			folderLabel.Font = new Font(StringTable.StringDecoder.Decode(12618), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			folderLabel.Location = new Point(6, 200);
			folderLabel.Name = StringTable.StringDecoder.Decode(12706);
			folderLabel.Size = new Size(37, 14);
			folderLabel.TabIndex = 28;
			folderLabel.Text = StringTable.StringDecoder.Decode(12722);
			messageList.AllColumns.Add(nameColumn);
			messageList.AllColumns.Add(fromColumn);
			messageList.AllColumns.Add(dateColumn);
			messageList.AllowColumnReorder = true;
			messageList.AllowDrop = true;
			messageList.BorderStyle = BorderStyle.FixedSingle;
			messageList.CellEditUseWholeCell = false;
			messageList.Columns.AddRange(new ColumnHeader[] { nameColumn, fromColumn, dateColumn });
			messageList.Cursor = Cursors.Default;
			messageList.FullRowSelect = true;
			messageList.GridLines = true;
			messageList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			messageList.HeaderUsesThemes = true;
			messageList.HeaderWordWrap = true;
			messageList.HideSelection = false;
			messageList.HighlightBackgroundColor = Color.Empty;
			messageList.HighlightForegroundColor = Color.Empty;
			messageList.IncludeColumnHeadersInCopy = true;
			messageList.Location = new Point(8, 232);
			messageList.Name = StringTable.StringDecoder.Decode(12734);
			messageList.SelectColumnsOnRightClickBehaviour = ObjectListView.ColumnSelectBehaviour.Submenu;
			messageList.ShowGroups = false;
			messageList.ShowImagesOnSubItems = true;
			messageList.Size = new Size(566, 215);
			messageList.TabIndex = 27;
			messageList.UseCompatibleStateImageBehavior = false;
			messageList.UseExplorerTheme = true;
			messageList.UseFiltering = true;
			messageList.View = View.Details;
			messageList.VirtualMode = true;
			nameColumn.AspectName = StringTable.StringDecoder.Decode(12776);
			nameColumn.FillsFreeSpace = true;
			nameColumn.Text = StringTable.StringDecoder.Decode(12802);
			nameColumn.Width = 181;
			fromColumn.AspectName = StringTable.StringDecoder.Decode(12828);
			fromColumn.Text = StringTable.StringDecoder.Decode(12872);
			fromColumn.Width = 150;
			dateColumn.AspectName = StringTable.StringDecoder.Decode(12902);
			dateColumn.Text = StringTable.StringDecoder.Decode(12944);
			dateColumn.Width = 100;
			pathLabel.AutoSize = true;
			pathLabel.BackColor = Color.Transparent;
			pathLabel.Font = new Font(StringTable.StringDecoder.Decode(12286), 10.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			pathLabel.ForeColor = Color.Teal;
			pathLabel.Location = new Point(342, 168);
			pathLabel.Name = StringTable.StringDecoder.Decode(12980);
			pathLabel.Size = new Size(97, 17);
			pathLabel.TabIndex = 30;
			pathLabel.Text = StringTable.StringDecoder.Decode(13006);
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.White;
			ClientSize = new Size(586, 569);
			Controls.Add(pathLabel);
			Controls.Add(folderLabel);
			Controls.Add(messageList);
			Controls.Add(headerLabel);
			Controls.Add(formatComboBox);
			Controls.Add(linkLabel);
			Controls.Add(statusLabel);
			Controls.Add(exportProgressBar);
			Controls.Add(sizeLimitTextBox);
			Controls.Add(cancelButton);
			Controls.Add(splitBySizeCheckBox);
			Controls.Add(exportButton);
			Controls.Add(helpLinkLabel);
			Controls.Add(optionsGroupBox);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject(StringTable.StringDecoder.Decode(13036));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = StringTable.StringDecoder.Decode(13060);
			SizeGripStyle = SizeGripStyle.Show;
			StartPosition = FormStartPosition.CenterParent;
			Text = StringTable.StringDecoder.Decode(13096);
			Load += OnFormLoad;
			FormClosing += OnFormClosing;
			optionsGroupBox.ResumeLayout(false);
			optionsGroupBox.PerformLayout();
			((ISupportInitialize)messageList).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		private void DisableStartButton()
		{
			exportButton.Enabled = false;
		}

		private void DisableSplitBySizeCheck()
		{
			splitBySizeCheckBox.Enabled = false;
		}

		private void DisableSizeLimitBox()
		{
			sizeLimitTextBox.Enabled = false;
		}

		private void DisableOutputFolderBox()
		{
			folderPathTextBox.Enabled = false;
		}

		private void DisableBrowseButton()
		{
			browseButton.Enabled = false;
		}

		private void SetStartButtonToStop()
		{
			exportButton.Text = StringTable.StringDecoder.Decode(13136);
		}

		private void ComputeSizeLimitBytes()
		{
			// Megabytes to bytes in long arithmetic: 10 gives 10485760 and 2048 gives 2147483648;
			// non-numeric text throws FormatException.
			maxSizeBytes = Convert.ToInt32(sizeLimitTextBox.Text) * 1024L * 1024;
		}

		private void ResetStartButtonText()
		{
			exportButton.Text = StringTable.StringDecoder.Decode(13160);
		}

		private void ResetProgressBar()
		{
			exportProgressBar.Value = 0;
		}

		private void ShowStatusMessage()
		{
			statusLabel.Text = StringTable.StringDecoder.Decode(13182);
		}

		private void EnableStartButton()
		{
			exportButton.Enabled = true;
		}

		private void EnableSplitBySizeCheck()
		{
			splitBySizeCheckBox.Enabled = true;
		}

		private void EnableSizeLimitBox()
		{
			sizeLimitTextBox.Enabled = true;
		}

		private void EnableOutputFolderBox()
		{
			folderPathTextBox.Enabled = true;
		}

		private void EnableBrowseButton()
		{
			browseButton.Enabled = true;
		}

		private void CloseIfStopRequested()
		{
			// The worker's last step, on the UI thread: the form is let go of, so a stop confirmed
			// before this closes the form here and one confirmed after it closes the form at once.
			exportThread = null;
			if (cancelRequested == 1)
			{
				Close();
			}
		}

		private void AddPendingItemToList()
		{
			if (currentProgress != null)
			{
				messageList.AddObject(currentProgress);
				messageList.RefreshObject(currentProgress);
				// Scrolls to the last row so the newest entry stays in view.
				messageList.EnsureVisible(messageList.GetItemCount() - 1);
			}
		}

		private sealed class SubjectHolder
		{
			public string subject;
		}

		private sealed class ProgressContext
		{
			public SubjectHolder subjectHolder;

			public int rowCount;

			public ExportNSFOptions owner;

			public void UpdateStatusWithCount()
			{
				// The subject is read from the shared holder at call time, so whatever was last
				// stored there is shown.
				owner.statusLabel.Text = StringTable.StringDecoder.Decode(44090) + rowCount.ToString() + StringTable.StringDecoder.Decode(44124) + subjectHolder.subject;
			}

			public void UpdateProgressAndList()
			{
				// rowCount must lie within the bar's Minimum and Maximum, or this assignment
				// throws.
				owner.exportProgressBar.Value = rowCount;
				if (owner.currentProgress != null)
				{
					owner.messageList.RefreshObject(owner.currentProgress);
				}
			}
		}
	}
}
