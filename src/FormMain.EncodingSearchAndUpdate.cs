/*
 * Handles the main form's card-production work outside the designer: loading image files into
 * design controls, building the magnetic stripe text and drawing it onto the print graphics,
 * running smart card plugins, searching the grid, deleting rows and writing changes back to the
 * database. Image binding walks the background, work and back panels and collects readable
 * problems in an optional error list. Search state is shared through searchWord and
 * clearSearchWord, and the search timer drops the word only when no search is running. Database
 * writes go through UpdateDataSource, which takes the rows found by GetChanges and is guarded by
 * the isDataBinded and duringUpdateDataSource flags. Closing and exiting share forceExit, which
 * Exit sets so that MainForm_Closing skips its confirmation prompts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CardPrinter;
using Common;
using DesignerControls;
using Plugins.Common;
using RunTimeControls;
using UI.Common;
using BLM;

namespace CardProduction
{
	public sealed partial class FormMain : Form, IProductionProject, IPluginHost, IPrintReport, ICardProductionApp
	{
		/// <summary>
		/// Binds file-based images on the background panel and on both current faces. Each panel is
		/// handled only when it exists, so a project without a back face still binds the others.
		/// errors may be null, in which case problems are not reported.
		/// </summary>
		private void BindConstantFormValues(RuntimeProjectSettings projectSettings, List<string> errors)
		{
			// Background
			if (formPanel != null)
			{
				BindPanelChildValues(projectSettings, formPanel.Controls, errors);
			}

			// Current selected face (font or back)
			if (currentWorkPanel != null)
			{
				BindPanelChildValues(projectSettings, currentWorkPanel.Controls, errors);
			}

			if (currentBackPanel != null)
			{
				BindPanelChildValues(projectSettings, currentBackPanel.Controls, errors);
			}
		}

		/// <summary>
		/// Looks only at the direct children of the given collection and matches by exact type, so
		/// a control derived from either image class, or one nested inside a child container, is
		/// skipped. Both image kinds always receive the project's DataSourceProperties. A file is
		/// read only when the image is not embedded, has a non-blank path and is not bound to a
		/// data source.
		/// </summary>
		private void BindPanelChildValues(RuntimeProjectSettings projectSettings, Control.ControlCollection controls, List<string> errors)
		{
			foreach (var control in controls)
			{
				if (control.GetType() == typeof(RunTimeImageControl))
				{
					var imageControl = (RunTimeImageControl)control;
					imageControl.DataSourceProperties = projectSettings.DataSourceProperties;

					if (!imageControl.EmbeddedResource &&
						!StringUtils.IsNullOrWhitespace(imageControl.ImagePath) &&
						imageControl.DataSource == Enums.DataSources.NONE)
					{
						// Loading is started through the control's own LoadParallelyFromFile after
						// IsLoading is raised. Any exception from starting it is swallowed, so for
						// this control type only a missing file reaches the error list.
						if (File.Exists(imageControl.ImagePath))
						{
							try
							{
								imageControl.IsLoading = true;
								imageControl.LoadParallelyFromFile(imageControl.ImagePath);
							}
							catch (Exception)
							{
							}
						}
						else
						{
							if (errors != null)
							{
								errors.Add("Image file does not exist: " + imageControl.ImagePath);
							}
						}
					}
				}

				if (control.GetType() == typeof(ImageControl))
				{
					var imageControl = (ImageControl)control;
					imageControl.DataSourceProperties = projectSettings.DataSourceProperties;

					if (!imageControl.EmbeddedResource &&
						!StringUtils.IsNullOrWhitespace(imageControl.ImagePath) &&
						imageControl.DataSource == Enums.DataSources.NONE)
					{
						if (File.Exists(imageControl.ImagePath))
						{
							try
							{
								// The file is read fully into memory and the Bitmap is built from
								// a stream instead of the path, so GDI+ does not keep the image
								// file locked. The MemoryStream is not disposed here because a
								// Bitmap made from a stream needs that stream for as long as the
								// image lives.
								byte[] bytes = File.ReadAllBytes(imageControl.ImagePath);
								var ms = new MemoryStream();
								ms.Write(bytes, 0, bytes.Length);
								var image = new Bitmap(ms);
								imageControl.Image = image;
							}
							catch (Exception ex)
							{
								// A failed read clears any earlier image so the control does not
								// show a stale picture, and the exception text goes into the error
								// report.
								imageControl.Image = null;

								if (errors != null)
								{
									errors.Add("Image file cannot be read: " + imageControl.ImagePath + " (" + ex.Message + ")");
								}
							}
						}
						else
						{
							imageControl.Image = null;

							if (errors != null)
							{
								errors.Add("Image file does not exist: " + imageControl.ImagePath);
							}
						}
					}
				}
			}
		}

		private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
		{
		}

		private void printDocument1_EndPrint(object sender, PrintEventArgs e)
		{
		}

		/// <summary>
		/// Returns false when the back panel or its MagneticPathControl is missing; any other
		/// failure is logged and rethrown. Each enabled track adds one line made of
		/// ManufacturerEncoding, the track digit, the track's start value, the data, the stop value
		/// and CRLF, in the order 1, 2, 3. For example, with encoding "A", start "B", data "123"
		/// and stop "C", track 2 gives "A2B123C\r\n". The whole text is drawn in white at the
		/// top-left of g.
		/// </summary>
		private bool EncodeMagneticStripe(DataGridViewRow row, CardPrinterManager cardPrinter, Graphics g)
		{
			logger.Debug("EncodeMagneticStrip - BEGIN");

			try
			{
				if (currentBackPanel == null)
				{
					logger.Debug("No currentBackPanel. Encoding of magnetic stripe is cancelled");

					return false;
				}

				ReportPrintProgressAsync("Starting magnetic stripe encoding");

				string data = string.Empty;

				// Only the back panel is searched for the magnetic control.
				var magneticPathControl = (MagneticPathControl)ControlHelpers.FindControlByType(currentBackPanel, typeof(MagneticPathControl));

				if (magneticPathControl == null)
				{
					logger.Debug("No MagneticPathControl was found. Encoding of magnetic stripe is cancelled");

					return false;
				}

				var magneticConfiguration = magneticPathControl.GetMagneticStripConfiguration();

				// The database binding is used only when a DataSourceFilter is also set. Otherwise
				// the control's fixed TrackOne, TrackTwo and TrackThree values are encoded, even
				// when DataSource is DATABASE.
				if (magneticPathControl.DataSource == Enums.DataSources.DATABASE &&
					magneticPathControl.DataSourceFilter != null)
				{
					logger.Debug("MagneticPathControl is bound to database");

					DataSourceProperties dataSourceProperties = magneticPathControl.DataSourceFilter;
					// Track values are looked up by the row's own index in the table behind it,
					// which the grid's sort order does not change.
					DataRow rowData = ToDataRow(row);

					var tracks = Common.MagneticStrip.MagneticStripUtils.GetTracks(dataSourceProperties, rowData.Table, rowData.Table.Rows.IndexOf(rowData));

					// An empty track dictionary is raised as an error here. On the unbound path,
					// by contrast, having no tracks just leaves an empty string, which is still
					// drawn and reported as success.
					if (tracks.Count == 0)
					{
						throw new Exception("No track was enabled. Nothing to encode");
					}
					else
					{
						if (tracks.ContainsKey(Enums.MagneticFieldTrack.TRACK_1))
						{
							logger.Debug("MagneticPathControl is configured to use TRACK_1");

							data += string.Format("{0}1{1}{2}{3}\r\n",
								magneticConfiguration.ManufacturerEncoding,
								magneticConfiguration.TrackOneStart,
								tracks[Enums.MagneticFieldTrack.TRACK_1],
								magneticConfiguration.TrackOneStop);
						}

						if (tracks.ContainsKey(Enums.MagneticFieldTrack.TRACK_2))
						{
							logger.Debug("MagneticPathControl is configured to use TRACK_2");

							// Only database track 2 values are filtered through
							// RemoveNonCompliantCharFromMagneticStripe. Tracks 1 and 3, and every
							// unbound track, are sent exactly as given.
							var trackTwoData = tracks[Enums.MagneticFieldTrack.TRACK_2];

							// Remove the invalid characters from track2 data
							string result = RemoveNonCompliantCharFromMagneticStripe(trackTwoData);
							logger.Debug($"Magnetic stripe data transmformation {trackTwoData} --> {result}");

							trackTwoData = result;

							data += string.Format("{0}2{1}{2}{3}\r\n",
								magneticConfiguration.ManufacturerEncoding,
								magneticConfiguration.TrackTwoStart,
								trackTwoData,
								magneticConfiguration.TrackTwoStop);
						}

						if (tracks.ContainsKey(Enums.MagneticFieldTrack.TRACK_3))
						{
							logger.Debug("MagneticPathControl is configured to use TRACK_3");

							data += string.Format("{0}3{1}{2}{3}\r\n",
								magneticConfiguration.ManufacturerEncoding,
								magneticConfiguration.TrackThreeStart,
								tracks[Enums.MagneticFieldTrack.TRACK_3],
								magneticConfiguration.TrackThreeStop);
						}
					}
				}
				else
				{
					logger.Debug("MagneticPathControl is NOT bound to database");

					if (!string.IsNullOrEmpty(magneticPathControl.TrackOne))
					{
						logger.Debug("MagneticPathControl is configured to use TrackOne");

						data += string.Format("{0}1{1}{2}{3}\r\n",
							magneticConfiguration.ManufacturerEncoding,
							magneticConfiguration.TrackOneStart,
							magneticPathControl.TrackOne,
							magneticConfiguration.TrackOneStop);
					}

					if (!string.IsNullOrEmpty(magneticPathControl.TrackTwo))
					{
						logger.Debug("MagneticPathControl is configured to use TrackTwo");

						data += string.Format("{0}2{1}{2}{3}\r\n",
							magneticConfiguration.ManufacturerEncoding,
							magneticConfiguration.TrackTwoStart,
							magneticPathControl.TrackTwo,
							magneticConfiguration.TrackTwoStop);
					}

					if (!string.IsNullOrEmpty(magneticPathControl.TrackThree))
					{
						logger.Debug("MagneticPathControl is configured to use TrackThree");

						data += string.Format("{0}3{1}{2}{3}\r\n",
							magneticConfiguration.ManufacturerEncoding,
							magneticConfiguration.TrackThreeStart,
							magneticPathControl.TrackThree,
							magneticConfiguration.TrackThreeStop);
					}
				}

				logger.Debug("The following magnetic string is sent to printer: " + data);

				// The font family and size come from application settings. The Font and SolidBrush
				// are disposed right after the single DrawString call.
				string fontFamily = Properties.Settings.Default.MAGNETIC_STRIPE_FONT_FAMILY;
				int fontSize = Properties.Settings.Default.MAGNETIC_STRIPE_FONT_SIZE;

				logger.Debug("Magnetic stripe is drawn using the following font");
				logger.Debug("    Font family: " + fontFamily);
				logger.Debug("    Font size: " + fontSize);

				using (var font = new Font(fontFamily, fontSize))
				using (var brush = new SolidBrush(Color.White))
				{
					g.DrawString(data, font, brush, new PointF(0, 0));
				}

				ReportPrintProgressAsync("Ending magnetic encoding");
				logger.Debug("EncodeMagneticStrip - COMPLETED");

				return true;
			}
			catch (Exception ex)
			{
				// Exceptions are logged and rethrown unchanged, so the caller decides whether the
				// card run stops. The finally block logs END on every path, including the early
				// false returns.
				logger.Error("EncodeMagneticStrip - ERROR");
				logger.Error(ex.ToString());

				throw;
			}
			finally
			{
				logger.Debug("EncodeMagneticStrip - END");
			}
		}

		/// <summary>
		/// Keeps the allowed characters in their original order and drops all others. The kept set,
		/// digits plus ; : &lt; = &gt; ?, is the contiguous ASCII range from '0' to '?'. Example:
		/// "12-34=56?x" becomes "1234=56?". data must not be null, since it is enumerated directly.
		/// </summary>
		private string RemoveNonCompliantCharFromMagneticStripe(string data)
		{
			char[] validChar = { ';', ':', '<', '=', '>', '?' };
			var sb = new StringBuilder();
			// Remove the invalid characters from track2 data
			foreach (var character in data)
			{
				if (character >= '0' && character <= '9')
				{
					sb.Append(character);
				}
				if (Array.IndexOf(validChar, character) != -1)
				{
					sb.Append(character);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Runs every smart card plugin of the operation in order, passing each the row, the
		/// printer name and the report. The first failure is logged, reported as progress, shown to
		/// the user, recorded against the row with AppendRowError and rethrown, so later plugins in
		/// the list are not called.
		/// </summary>
		private void EncodeSmartCard(PrintRowOperationState operation)
		{
			foreach (ISmartCardPlugin plugin in operation.Plugins)
			{
				try
				{
					logger.Debug("Calling SmartCardPlugin.Encode");
					var args = new PrintRowEventArgs(operation.DataRow, pd.PrinterSettings.PrinterName, operation.Report, null);

					plugin.Encode(args);

					logger.Debug("Smart card encoding completed successfully");
					ReportPrintProgressAsync("Smart card encoding completed successfully");

				}
				catch (Exception ex)
				{
					logger.Debug("Smart card encoding failed");
					logger.Error(ex.ToString());

					ReportPrintProgressAsync("Smart card encoding failed. Error is: " + ex.Message);

					UIHelpers.MessageBox(this, "Smart card encoding failed\n\nError is: " + ex.Message, "Smart Card", MessageBoxIcon.Error);

					AppendRowError(operation.DataRow, "Smart card encoding failed");

					throw;
				}
			}
		}

		/// <summary>
		/// When no printer is selected yet, the printer dialog runs first, and cancelling it aborts
		/// page setup. After OK, orientation is forced to landscape whatever the user chose, and
		/// the printer name is stored under HKEY_LOCAL_MACHINE.
		/// </summary>
		private void toolStripPageSetup_Click(object sender, EventArgs e)
		{
			try
			{
				if (pd.PrinterSettings.PrinterName == "")
				{
					if (!ConfigurePrintSettingsDialog(null))
					{
						return;
					}
				}

				psd.Document = pd;
				psd.PageSettings = pd.DefaultPageSettings;
				if (psd.ShowDialog() == DialogResult.OK)
				{
					pd.DefaultPageSettings = psd.PageSettings;
					pd.DefaultPageSettings.Landscape = true;

					RegistrySettingsProvider.SaveKeyValue("PrintSettings", "DefaultPrinterName",
						pd.PrinterSettings.PrinterName, RegistrySettingsProvider.SettingsLevel.HKEY_LOCAL_MACHINE);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex);
			}
		}

		private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			PrintPreview();
		}

		/// <summary>
		/// Nothing runs in the designer. The recent projects menu is filled before Load, and a
		/// false Load exits without asking. The first recent project opens automatically only when
		/// that option is on and the file still exists. Any failure is logged, shown in the error
		/// form and ends the application.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (DesignMode)
			{
				return;
			}

			ReloadRecentProjectsMenu();

			try
			{
				if (!Load())
				{
					Exit(true);
					return;
				}

				if (GlobalConfiguration.Instance.AutoOpenLastProject &&
					recentProjects.GetList().Count > 0 &&
					File.Exists(recentProjects.GetList()[0]))
				{
					LoadProject(recentProjects.GetList()[0]);
				}
			}
			catch (Exception ex)
			{
				// An AggregateException is replaced by its InnerException, which is its first
				// inner exception, so the dialog shows the underlying error rather than the
				// wrapper.
				var aggEx = ex as AggregateException;
				if (aggEx != null)
				{
					ex = aggEx.InnerException;
				}

				logger.Error(ex.ToString());

				FormError.ShowDialog(this, ex, true);
				Exit(true);
			}
		}

		/// <summary>
		/// forceExit tells MainForm_Closing to skip the save and exit prompts, and Application.Exit
		/// then closes the forms.
		/// </summary>
		private void Exit(bool noConfirm)
		{
			forceExit = noConfirm;
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// In print server mode no login is shown and the call succeeds. Otherwise a cancelled
		/// login returns false so the caller can close the application. A successful login stores
		/// the login name in settings and enables each print, preview and page setup command only
		/// when the user CanPrint.
		/// </summary>
		private bool ShowLoginForm()
		{
			if (Program.PrintServerMode) return true;
			using (var loginForm = new FormLogin(true, settings.userName))
			{
				if (loginForm.ShowDialog(this) != DialogResult.OK)
				{
					// Close the application
					return false;
				}

				settings.userName = LoginService.Instance.User.LoginName;

				UserDetails user = LoginService.Instance.User;

				menuItemFastPrint.Enabled = user.CanPrint;
				menuItemPrint.Enabled = user.CanPrint;
				toolStripButtonPrintPreview.Enabled = user.CanPrint;
				printToolStripMenuItem.Enabled = user.CanPrint;
				toolStripPageSetup.Enabled = user.CanPrint;
				printPreviewToolStripMenuItem.Enabled = user.CanPrint;
				toolStripButtonPrintPreview.Enabled = user.CanPrint;
			}

			return true;
		}

		/// <summary>
		/// The first ten File menu items are fixed. Everything after them, including the separator
		/// and Exit item added last time, is removed and rebuilt. Each recent file gets an entry
		/// like "&amp;1 name", where the &amp; makes the number its access key (with ten entries,
		/// "&amp;10" uses '1'), and its Tag holds the full path. With no recent files, a disabled
		/// placeholder is shown instead. The separator and Exit are appended again at the end.
		/// </summary>
		private void ReloadRecentProjectsMenu()
		{
			for (int i = toolStripMenuItemFile.DropDownItems.Count - 1; i >= 10; i--)
			{
				toolStripMenuItemFile.DropDownItems.RemoveAt(i);
			}

			System.Collections.Specialized.StringCollection list = recentProjects.GetList();

			if (list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					string filename = list[i];
					string shortFilename = PathUtils.Shorten(filename);

					var menuItem = new ToolStripMenuItem(string.Format("&{0} {1}", i + 1, shortFilename));
					menuItem.ToolTipText = filename;
					menuItem.Tag = filename;
					menuItem.Click += RecentProjectLoad_Click;

					toolStripMenuItemFile.DropDownItems.Add(menuItem);
				}
			}
			else
			{
				var menuItem = new ToolStripMenuItem("No recent projects");
				menuItem.Enabled = false;
				toolStripMenuItemFile.DropDownItems.Add(menuItem);
			}

			toolStripMenuItemFile.DropDownItems.AddRange(new ToolStripItem[] { toolStripSeparator7, exitToolStripMenuItem });
		}

		private void RecentProjectLoad_Click(object sender, EventArgs e)
		{
			// The full path is read from the Tag set when the menu was built, not from the
			// shortened menu text.
			LoadProject(((ToolStripMenuItem)sender).Tag.ToString());
		}

		private void toolStripButtonCancelSorting_Click(object sender, System.EventArgs e)
		{
			CancelSorting();
		}

		/// <summary>
		/// Only acts when the grid has a data source, which is cast to DataView. Clearing its Sort
		/// resets only the view; the ordering fields set below then drive the reload. Errors are
		/// logged and shown rather than thrown.
		/// </summary>
		private void CancelSorting()
		{
			try
			{
				if (dataGridView.DataSource != null)
				{
					((DataView)dataGridView.DataSource).Sort = string.Empty;
					dataGridView.Invalidate();
					// The records are sorted by the query: back to the key order they open in.
					orderByColumnName = primaryKey.Length > 0 ? primaryKey[0].ColumnName : dtRecords.Columns[0].ColumnName;
					orderByASC = true;
					LoadDataSource(false, true, null, true);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex);
			}
		}

		/// <summary>
		/// Cancels any running load first. Unless forceExit is set, unsaved changes raise a
		/// Yes/No/Cancel question. Cancel, or a failed commit, keeps the form open. Yes commits and
		/// then still asks to confirm the exit. No discards the changes and closes without the
		/// second question. exitApplicationCancelled is set only when that exit question is
		/// declined.
		/// </summary>
		private void MainForm_Closing(object sender, FormClosingEventArgs e)
		{
			bool cancelCommit = false;
			exitApplicationCancelled = false;

			if (operationLoadingData != null)
			{
				var operation = operationLoadingData;
				operationLoadingData = null;
				operation.Cancel();
			}

			if (!forceExit)
			{
				if (hasChanges)
				{
					DialogResult result = UIHelpers.QuestionBox(this,
						"Current record was changed and was not saved yet. Would like to save the changes before exiting ?",
						"Commit",
						MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1);

					if (result == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
					else if (result == DialogResult.Yes)
					{
						if (!CommitChanges())
						{
							e.Cancel = true;
							return;
						}
					}
					else if (result == DialogResult.No)
					{
						CancelChanges(false);
						e.Cancel = false;
						cancelCommit = true;
					}
				}

				if (!cancelCommit)
				{
					if (UIHelpers.QuestionBox(this, "Do you really want to exit ?", "exit",
						MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
					{
						e.Cancel = true;
						exitApplicationCancelled = true;
						return;
					}
				}
			}

			// Settings are written before the camera check below, so they are saved even when that
			// check keeps the form open. Any exception from the check is swallowed and the close
			// continues.
			ToolStripManager.SaveSettings(this);
			settings.Save();

			try
			{
				if (frmRemoteCam != null)
				{
					if (openDialogs.Contains(Enums.ProductionExternalDialogs.CanonCamera))
					{
						UIHelpers.MessageBox(this, "Canon camera dialog is open. Close this dialog first.", "Close", MessageBoxIcon.Exclamation);
						e.Cancel = true;
						return;
					}
				}
			}
			catch
			{
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// After the form has closed, settings are saved and Exit(true) is called so that no
			// confirmation is asked again.
			base.OnClosed(e);

			SaveSettings();
			Exit(true);
		}

		/// <summary>
		/// Only one external dialog may be open at a time, tracked in openDialogs. If the camera
		/// dialog is already open, its window is set back to the normal state (errors there are
		/// ignored) and no new one is made. Otherwise a new camera form is created, registered and
		/// shown as owned by this form.
		/// </summary>
		private void toolStripCanonCamera_Click(object sender, EventArgs e)
		{
			try
			{
				if (openDialogs.Contains(Enums.ProductionExternalDialogs.CanonCamera))
				{
					try
					{
						frmRemoteCam.WindowState = FormWindowState.Normal;
					}
					catch
					{
					}
					return;
				}

				if (openDialogs.Count > 0)
				{
					UIHelpers.MessageBox(this, "Another external dialog is already open.", "Open", MessageBoxIcon.Exclamation);
					return;
				}

				frmRemoteCam = new RemoteCam.FormCanonMain();
				openDialogs.Add(Enums.ProductionExternalDialogs.CanonCamera);
				frmRemoteCam.Show(this);

			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex);
			}
		}

		private void toolStripTWAIN_Click(object sender, EventArgs e)
		{
			RunTwain(false);
		}

		/// <summary>
		/// duringTwain stops a second TWAIN window from opening while a call is running, and the
		/// finally block clears it even if OpenWindow throws. OnGotTwainImage is passed as the
		/// callback for acquired images.
		/// </summary>
		private void RunTwain(bool fast)
		{
			if (duringTwain) return;
			duringTwain = true;
			try
			{
				TwainGui.TwainMethods.OpenWindow(this, OnGotTwainImage, fast);
			}
			finally
			{
				duringTwain = false;
			}
		}

		/// <summary>
		/// Reuses an open save-image tool window. Only a window opened here is set to close itself
		/// after saving, so a window the user already had open stays open.
		/// </summary>
		private void OnGotTwainImage(Bitmap image)
		{
			try
			{
				var formImage = toolWindowsManager.GetWindow<FormSaveImage>();
				if (formImage == null)
				{
					formImage = EnsureFormSaveImageIsOpened();
					formImage.AutoCloseOnSave = true;
				}

				formImage.BindImage(image);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat("Error while saving TWAIN image: {0}", ex);
				UIHelpers.ErrorBox(this, ex);
			}
		}

		/// <summary>
		/// Returns the matching row index, or -1; an empty search string returns -1 at once. The
		/// search starts one row past the current row, wrapping at either end, or at row 0 when
		/// startFromTop. For example, with 5 rows and row 4 current, FORWARD starts at 0; with row
		/// 0 current, REVERSE starts at 4. The timer is stopped and clearSearchWord lowered so
		/// searchWord is not cleared mid-search; both are restored at the end.
		/// </summary>
		public int ManualSearch(string searchString, Enums.SearchTypes searchType, Enums.SearchDirection direction, bool startFromTop)
		{
			if (searchString == string.Empty)
				return -1;

			searchTimer.Stop();
			clearSearchWord = false;
			int currentIndex = dataGridView.CurrentRow.Index;
			searchWord = searchString;
			if (!startFromTop)
			{
				switch (direction)
				{
					case Enums.SearchDirection.FORWARD:
						currentIndex = (++currentIndex) % dataGridView.Rows.Count;
						break;
					case Enums.SearchDirection.REVERSE:
						currentIndex = (--currentIndex) == (-1) ? dataGridView.Rows.Count - 1 : currentIndex;
						break;
				}
			}
			else
			{
				currentIndex = 0;
			}
			int result = -1;
			// The rows selected before the search are saved and selected again afterwards. This
			// keeps the user's multi-row selection while the current cell moves to the match in
			// the same column.
			int length = dataGridView.SelectedRows.Count;
			List<int> indexes = new List<int>();
			if (length > 0)
			{
				for (int i = (length - 1); i >= 0; i--)
				{
					indexes.Add(dataGridView.SelectedRows[i].Index);
				}
			}
			result = Search(currentIndex, searchType, direction);
			if (result != -1)
			{
				DataGridViewRow row = dataGridView.Rows[result];
				dataGridView.ClearSelection();
				row.Selected = true;
				dataGridView.ClearSelection();
				dataGridView.Rows[result].Cells[dataGridView.CurrentCell.ColumnIndex].Selected = true;
				dataGridView.CurrentCell = dataGridView.Rows[result].Cells[dataGridView.CurrentCell.ColumnIndex];
			}
			foreach (int index in indexes)
			{
				dataGridView.Rows[index].Selected = true;
			}
			clearSearchWord = true;
			searchTimer.Start();
			return result;
		}

		/// <summary>
		/// Compares the current column's formatted value, upper-cased, with searchWord upper-cased,
		/// so matching ignores letter case. Cells that are null, DBNull or shorter than the word
		/// are skipped. The index moves one row per step in the given direction, wrapping at either
		/// end; NONE starts at row 0 and moves forward. The loop returns -1 when the index comes
		/// back to startIndex.
		/// </summary>
		private int Search(int startIndex, Enums.SearchTypes searchType, Enums.SearchDirection direction)
		{
			int index = 0;
			if (direction != Enums.SearchDirection.NONE)
				index = startIndex;

			while (true)
			{
				int cell = dataGridView.CurrentCell.ColumnIndex;
				DataGridViewRow row = dataGridView.Rows[index];
				DataGridViewCell cur = row.Cells[cell];
				if (cur.Value != null && cur.Value.GetType() != typeof(DBNull) && searchWord.Length <= cur.FormattedValue.ToString().Length)
				{
					string str = dataGridView.Rows[index].Cells[dataGridView.CurrentCell.ColumnIndex].FormattedValue.ToString();
					str = str.ToUpper();
					switch (searchType)
					{
						case Enums.SearchTypes.STARTS_WITH:
							if(str.StartsWith(searchWord.ToUpper()))
								return index;
							break;
						case Enums.SearchTypes.ENDS_WITH:
							if(str.EndsWith(searchWord.ToUpper()))
								return index;

							break;
						case Enums.SearchTypes.EXACT_FROM_START:
							// The length check above guarantees that Substring can take
							// searchWord.Length characters here.
							if(str.Substring(0, searchWord.Length).CompareTo(searchWord.ToUpper()) == 0)
								return index;
							break;
						case Enums.SearchTypes.PART_OF_STRING:
							if(!(str.IndexOf(searchWord.ToUpper(), 0) == -1))
								return index;
							break;
						default:
							if (str == searchWord.ToUpper())
								return index;
						break;
					}
				}
				switch (direction)
				{
					case Enums.SearchDirection.FORWARD:
						index = (++index) % dataGridView.Rows.Count;
						break;
					case Enums.SearchDirection.REVERSE:
						index = (--index) >= 0 ? index : dataGridView.Rows.Count - 1;
						break;
					case Enums.SearchDirection.NONE:
						index = (++index) % dataGridView.Rows.Count;
						break;
				}

				if (index == startIndex)
					return -1;
			}
		}

		private void searchTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// searchWord is cleared only when no ManualSearch is in progress, since that method
			// lowers clearSearchWord while it runs.
			if (clearSearchWord)
			{
				searchWord = string.Empty;
			}
		}

		/// <summary>
		/// Gets only records where changes exits
		/// </summary>
		/// <param name="dt">DataTable we want to perform the action on</param>
		/// <returns>Array of changed records (data rows)</returns>
		private DataRow[] GetChanges(DataTable dt)
		{
			// Added, Modified and Deleted rows are all returned. Rows deleted with DataRow.Delete
			// stay in Rows until their changes are accepted, which is how deletions reach the
			// database.
			List<DataRow> changed = new List<DataRow>();

			foreach (DataRow dr in dt.Rows)
			{
				if (dr.RowState != DataRowState.Unchanged && dr.RowState != DataRowState.Detached)
				{
					changed.Add(dr);
				}
			}
			return changed.ToArray();
		}

		private bool UpdateDataSource()
		{
			// When nothing has changed, the call returns true without touching the database.
			DataRow[] changed = GetChanges(dtRecords);

			if (changed.Length == 0)
			{
				return true;
			}

			return UpdateDataSource(changed);
		}

		/// <summary>
		/// Returns true without writing for cloud or SDK projects and when a database plugin is
		/// loaded. Returns false when there is no connection string, no primary key or the data is
		/// not bound. duringUpdateDataSource marks the whole write. isDataBinded is lowered before
		/// the connection opens and set back to true by the inner finally.
		/// </summary>
		private bool UpdateDataSource(DataRow[] rows)
		{
			if (IsCloudProject || sdkMode)
			{
				return true;
			}

			OleDbDataAdapter oleDbAdapter = null;

			if (pluginsLoader.DatabasePlugin != null)
			{
				return true;
			}

			if (projConnSettings == null || string.IsNullOrEmpty(projConnSettings.ConnectionString))
			{
				return false;
			}

			logger.DebugFormat("Enter to UpdateDataSource. isDataBinded = {0}", isDataBinded);

			if (!hasPrimaryKey)
			{
				logger.DebugFormat("Exit from UpdateDataSource. hasPrimaryKey = {0}", hasPrimaryKey);
				return false;
			}

			if (!isDataBinded)
			{
				return false;
			}

			duringUpdateDataSource = true;

			try
			{

				logger.DebugFormat("Inside UpdateDataSource. isDataBinded = {0}", isDataBinded);

				var dbProvider = new DbFactoryProvider(projConnSettings.ProviderName);

				using (DbConnection conn = dbProvider.GetConnection())
				{
					conn.ConnectionString = projConnSettings.ConnectionString;

					try
					{
						if (!ConnectToDB(false))
						{
							return false;
						}

						isDataBinded = false;

						conn.Open();

						using (DbCommand selectCommand = conn.CreateCommand())
						{
							selectCommand.CommandType = CommandType.Text;
							// The adapter's select command is the project's first query, from
							// which the command builder derives the INSERT, UPDATE and DELETE
							// commands.
							selectCommand.CommandText = projConnSettings.QueryStrings[0];

							using (DbDataAdapter da = dbProvider.GetDataAdapter(selectCommand))
							{
								// For an Access table whose only key is auto-increment, RowUpdated
								// is hooked so each inserted row receives its generated key. The
								// handler is removed again in the finally block.
								if (IsMsAccess && hasSingleAutoIncPrimaryKey)
								{
									oleDbAdapter = (OleDbDataAdapter)da;
									oleDbAdapter.RowUpdated += oleDbAdapter_RowUpdated;
								}

								using (DbCommandBuilder commandBuilder = dbProvider.GetCommandBuilder())
								{

									commandBuilder.DataAdapter = da;

									// OverwriteChanges makes the generated WHERE clauses use only
									// the key columns, and SetAllValues false below makes each
									// UPDATE set only the changed columns. Names are quoted with
									// brackets for every provider except System.Data.OracleClient.
									commandBuilder.ConflictOption = System.Data.ConflictOption.OverwriteChanges;

									if (projConnSettings.ProviderName != "System.Data.OracleClient")
									{
										commandBuilder.QuotePrefix = "[";
										commandBuilder.QuoteSuffix = "]";
									}

									commandBuilder.SetAllValues = false;

									// AcceptChangesDuringUpdate makes each successfully written
									// Added or Modified row Unchanged and removes Deleted rows,
									// which the counts below rely on. With ContinueUpdateOnError
									// false, the first failing row throws, and the catch reports
									// it as a failed commit.
									da.AcceptChangesDuringUpdate = true;
									da.MissingMappingAction = MissingMappingAction.Passthrough;
									da.MissingSchemaAction = MissingSchemaAction.AddWithKey;

									da.ContinueUpdateOnError = false;

									// Counting Added rows before and after Update gives the number
									// of inserts that reached the database, and that number is
									// added to totalRowCount. For example, 3 added rows all saved
									// give 3 before and 0 after, so totalRowCount grows by 3. If
									// Update throws, the count is left unchanged.
									int addedBeforeUpdate = 0;

									foreach (DataRow r in rows)
									{
										if (r.RowState == DataRowState.Added)
										{
											addedBeforeUpdate++;
										}
									}

									da.Update(rows);

									int addedAfterUpdate = 0;

									foreach (DataRow r in rows)
									{
										if (r.RowState == DataRowState.Added)
										{
											addedAfterUpdate++;
										}
									}
									totalRowCount = totalRowCount + addedBeforeUpdate - addedAfterUpdate;

									conn.Close();
								}
							}
						}
						return true;
					}
					catch (Exception ex)
					{
						logger.ErrorFormat("Could not update database.Failed with error: {0}", ex);
						UIHelpers.MessageBox(this, "Failed to commit changes\n\n" + ex.Message, "Commit Changes", MessageBoxIcon.Error);
						return false;
					}
					finally
					{
						isDataBinded = true;
						if (oleDbAdapter != null)
						{
							oleDbAdapter.RowUpdated -= oleDbAdapter_RowUpdated;
						}
					}
				}
			}
			finally
			{
				duringUpdateDataSource = false;
			}
		}

		/// <summary>
		/// Takes the new auto-increment PK value from the database
		/// and update the current row with this value
		/// </summary>
		private void oleDbAdapter_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
		{
			if (e.StatementType == StatementType.Insert)
			{
				// Runs SELECT @@Identity on the connection that did the insert, so it returns the
				// key that insert just generated. The value is stored in the row's first primary
				// key column; the cast expects the scalar to be an int.
				OleDbCommand selectIdentity = e.Command.Connection.CreateCommand();
				selectIdentity.CommandText = "SELECT @@Identity";
				selectIdentity.Connection = e.Command.Connection;
				int insertedId = (int)selectIdentity.ExecuteScalar();
				e.Row[primaryKey[0]] = insertedId;
			}
		}

		private void dataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
		}

		private void toolStripButtonRefresh_Click(object sender, System.EventArgs e)
		{
			LoadDataSource(true, true, null, true);
		}

		private void bindingNavigatorDeleteItem_Click(object sender, EventArgs e)
		{
			DeleteSelectedRows();
		}

		/// <summary>
		/// Does nothing for a null row, the grid's new-row placeholder, a row without a bound
		/// DataRow, or when the user answers No. DataRow.Delete marks a stored row as Deleted, and
		/// UpdateDataSource later removes it from the database. A row added but never saved is
		/// detached at once and so never sent. Focus then returns to lastControl if one is set.
		/// </summary>
		private void DeleteRow(DataGridViewRow row, bool confirmationNeeded)
		{
			if (row == null)
				return;

			if (row.IsNewRow)
				return;

			DataRow dr = ToDataRow(row);

			if (dr == null)
				return;

			if (confirmationNeeded)
			{
				DialogResult result = UIHelpers.QuestionBox(this, "Are you sure you want to delete the selected record ?",
					"Delete", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
				{
					return;
				}
			}
			dr.Delete();
			//Set focus back to callee UI element
			if (lastControl != null)
			{
				lastControl.Focus();
			}
			formViewAdding = false;
		}

		/// <summary>
		/// Keeps a single search window. A new FormSearch is made only when none exists or the last
		/// one was disposed, and it is shown only when hidden.
		/// </summary>
		private void Search()
		{
			try
			{
				if (searchForm == null || searchForm.IsDisposed)
				{
					searchForm = new FormSearch(this);
				}

				if (!searchForm.Visible)
				{
					searchForm.Show(this);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				UIHelpers.ErrorBox(this, ex);
			}
		}

		private void toolStripButtonViewImage_Click(object sender, EventArgs e)
		{
			ShowImageWindowForCurrentRow();
		}
	}
}
