/*
 * Exercises the library's dialogs and editing controls by opening real windows and driving them
 * through their controls, then checks what each dialog hands back to its caller. A modal dialog
 * blocks the test thread inside ShowDialog, so each test builds a cDriver with an ordered list of
 * cStep entries. The driver's timer polls Application.OpenForms, matches the next step against an
 * unhandled visible window, and runs that step's action through BeginInvoke. A failure inside a
 * step cancels the open windows so ShowDialog returns, and Done rethrows it afterwards. Each test
 * instance gets its own temporary folder for the files the dialogs create or read; the constructor
 * creates it and Dispose removes it recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Controls.WinFormsUI;
using LORVETEC.Forms;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>
	/// Las ventanas de la librería abiertas bajo Xvfb y llevadas a través de sus controles: las
	/// modales se manejan con un temporizador que actúa sobre cada ventana según se abre.
	/// </summary>
	public class DialogWindowsTests : IDisposable
	{
		/// <summary>
		/// A GUID in "N" form (32 hex digits, no hyphens) makes the folder unique, so xUnit's
		/// separate instance per test never shares files with another test.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "dlg_" + Guid.NewGuid().ToString("N"));

		public DialogWindowsTests() { Directory.CreateDirectory(m_sFolder); }

		/// <summary>
		/// The recursive delete removes every file a test wrote, and it throws if a file in the
		/// folder is still held open.
		/// </summary>
		public void Dispose() { Directory.Delete(m_sFolder, true); }

		#region Helpers

		/// <summary>Un paso: la ventana que se espera y lo que se hace con ella.</summary>
		private sealed class cStep
		{
			/// <summary>
			/// Decides whether an open window is the one this step waits for; Act then receives
			/// that window.
			/// </summary>
			public Func<Form, bool> IsForm;
			public Action<Form> Act;
		}

		/// <summary>
		/// Matches by runtime type, so a subclass of T also matches; the cast in Act cannot fail
		/// because IsForm has already checked the type.
		/// </summary>
		private static cStep On<T>(Action<T> fnAct) where T : Form
		{
			return new cStep { IsForm = f => f is T, Act = f => fnAct((T)f) };
		}

		/// <summary>Una ventana de Mono (el diálogo de archivos o el de mensajes) por el nombre de su clase.</summary>
		private static cStep On(string sClassName, Action<Form> fnAct)
		{
			// Compares only the short type name, without namespace, so it can match window classes
			// of the platform that the test cannot name as a type.
			return new cStep { IsForm = f => f.GetType().Name == sClassName, Act = fnAct };
		}

		/// <summary>
		/// Da los pasos en orden sobre las ventanas que se van abriendo. Un fallo dentro de un paso
		/// cierra las ventanas abiertas y se lanza de nuevo en Done; si una ventana no aparece en
		/// diez segundos, también.
		/// </summary>
		private sealed class cDriver : IDisposable
		{
			/// <summary>
			/// Steps are consumed front to back, and a step leaves the queue only once its window
			/// has been found.
			/// </summary>
			private readonly Queue<cStep> m_pSteps;
			/// <summary>
			/// A Windows Forms timer raises Tick on the UI thread through the message loop, which
			/// keeps running inside ShowDialog, so OnTick can touch the windows directly.
			/// </summary>
			private readonly Timer m_oTimer = new Timer();
			/// <summary>
			/// Windows already handed to a step are skipped, so a parent dialog still open
			/// underneath is not matched again by a later step of the same type.
			/// </summary>
			private readonly HashSet<Form> m_pDone = new HashSet<Form>();
			/// <summary>
			/// Time of the last matched window, or of construction; the ten-second timeout is
			/// measured from here.
			/// </summary>
			private DateTime m_dtLast = DateTime.Now;
			/// <summary>
			/// First failure seen; once set, polling stops and Done rethrows it.
			/// </summary>
			private Exception m_oError;

			public cDriver(params cStep[] pSteps)
			{
				m_pSteps = new Queue<cStep>(pSteps);
				m_oTimer.Interval = 50;
				m_oTimer.Tick += OnTick;
				m_oTimer.Start();
			}

			private void OnTick(object sender, EventArgs e)
			{
				// Only visible windows count, so a dialog that has been constructed but not yet
				// shown is not matched.
				Form[] pForms = Application.OpenForms.Cast<Form>().Where(f => f.Visible && !m_pDone.Contains(f)).ToArray();
				// Either every step has run or one has failed, so polling ends and later windows
				// are left alone.
				if (m_pSteps.Count == 0 || m_oError != null)
				{
					m_oTimer.Stop();
					return;
				}
				// Takes the last matching window in the OpenForms list among those not yet
				// handled.
				Form oForm = pForms.LastOrDefault(m_pSteps.Peek().IsForm);
				if (oForm == null)
				{
					// If a step waits for a window that never opens, Fail runs on the first tick
					// more than 10 seconds after the previous match. It cancels the windows in the
					// snapshot so the blocking ShowDialog returns and Done can report the
					// TimeoutException.
					if ((DateTime.Now - m_dtLast).TotalSeconds > 10)
						Fail(new TimeoutException("No se abrió la ventana esperada"), pForms);
					return;
				}
				// The window is marked and the clock reset before the action runs, so the next
				// step's timeout starts from this match.
				m_pDone.Add(oForm);
				m_dtLast = DateTime.Now;
				// Fuera del temporizador, que no vuelve a saltar mientras su manejador espera en otra
				// ventana modal abierta por el paso.
				Action<Form> fnAct = m_pSteps.Dequeue().Act;
				// Exceptions from the action are caught inside the delegate and stored, so they
				// reach the test through Done rather than escaping into the message loop.
				oForm.BeginInvoke((MethodInvoker)delegate
				{
					try
					{
						fnAct(oForm);
					}
					catch (Exception oError)
					{
						// After a step failure, every open window is cancelled, not only the
						// unhandled visible ones, so nested dialogs also unwind.
						Fail(oError, Application.OpenForms.Cast<Form>().ToArray());
					}
				});
			}

			/// <summary>
			/// Setting DialogResult on a form shown with ShowDialog closes it. Walking the array in
			/// reverse cancels the later windows of the list first.
			/// </summary>
			private void Fail(Exception oError, Form[] pForms)
			{
				m_oError = oError;
				m_oTimer.Stop();
				foreach (Form oForm in Enumerable.Reverse(pForms))
					oForm.DialogResult = DialogResult.Cancel;
			}

			/// <summary>Lanza el fallo de un paso, o falla si quedó alguno sin dar.</summary>
			public void Done()
			{
				// The step's exception is kept as the inner exception, so its stack trace
				// survives.
				if (m_oError != null) throw new Exception("Falló un paso: " + m_oError.Message, m_oError);
				// A step whose window never opened before the dialog closed leaves the queue
				// non-empty and fails here.
				Assert.Empty(m_pSteps);
			}

			/// <summary>
			/// Disposing the timer stops it, so it cannot fire during a later test on the same
			/// thread.
			/// </summary>
			public void Dispose() { m_oTimer.Dispose(); }
		}

		private static T Find<T>(Control oParent, string sName) where T : Control
		{
			// Searches all descendants by Name; Single throws when no control or more than one
			// control has that name, so names must be unique within the whole tree.
			return (T)oParent.Controls.Find(sName, true).Single();
		}

		/// <summary>
		/// Cada control visible cabe en su contenedor y no pisa a ningún hermano visible, también
		/// dentro de los marcos, pestañas, paneles y controles de usuario (la ventana ya mostrada).
		/// </summary>
		private static void AssertLayout(Control oParent)
		{
			// Only visible children are checked, so hidden controls may overlap or stick out
			// freely.
			Control[] pChildren = oParent.Controls.Cast<Control>().Where(c => c.Visible).ToArray();
			for (int i = 0; i < pChildren.Length; i++)
			{
				// Bounds are in the parent's client coordinates. For example, a child at x = 200
				// that is 100 wide fails inside a client area 250 wide, because it reaches 300.
				Assert.True(oParent.ClientRectangle.Contains(pChildren[i].Bounds), pChildren[i].Name + " fuera de " + oParent.Name);
				// Each pair is checked once, since j starts after i; controls that merely share an
				// edge pass, because Rectangle.IntersectsWith needs a positive overlap.
				for (int j = i + 1; j < pChildren.Length; j++)
					Assert.False(pChildren[i].Bounds.IntersectsWith(pChildren[j].Bounds), pChildren[i].Name + " pisa a " + pChildren[j].Name);
				// The check recurses into group boxes, tab controls and any ScrollableControl,
				// which covers panels, tab pages and user controls.
				if (pChildren[i] is GroupBox || pChildren[i] is TabControl || pChildren[i] is ScrollableControl)
					AssertLayout(pChildren[i]);
			}
		}

		/// <summary>En el diálogo de Mono para guardar, escribe la ruta y pulsa Guardar.</summary>
		private static void SaveAs(Form oDialog, string sPath)
		{
			// The save dialog must contain exactly one direct child combo with DropDown style (the
			// path entry) and exactly one button captioned "Save", or Single throws.
			oDialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = sPath;
			oDialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
		}

		#endregion

		/// <summary>
		/// Drives cDbmsConnectionDlg in three modes: creating in a new geodatabase, choosing a
		/// point table, and connecting to a server.
		/// </summary>
		[Fact]
		public void ConnectionDialog_ReturnsConnectionFileAndReadOnlyForGeodatabasePointTableAndServer()
		{
			string sMdb = Path.Combine(m_sFolder, "datos.mdb");
			string sPnt = Path.Combine(m_sFolder, "puntos.mdb");

			// Crear en una base de datos geográfica nueva: se pide el nombre, que propone la capa dada.
			cDbmsConnectionDlg oDlg = new cDbmsConnectionDlg(eSourceTypes.GmdbFile, true, "parcelas");
			// Captured inside the step and read after the dialog has closed.
			string sDefault = null;
			using (cDriver oDriver = new cDriver(
				On<cDbmsConnectionDlg>(f =>
				{
					// In create mode, the read-only box and the server option start disabled.
					AssertLayout(f);
					Assert.False(Find<CheckBox>(f, "chkReadOnly").Enabled);
					Assert.False(Find<RadioButton>(f, "optDbmsType").Enabled);
					Find<TextBox>(f, "txtGmdbFileName").Text = sMdb;
					Find<Button>(f, "cmdAccept").PerformClick();
				}),
				On<InputTextDlg>(f => { sDefault = f.Controls["txtValue"].Text; f.Controls["txtValue"].Text = "parcelas2"; ((Button)f.AcceptButton).PerformClick(); })))
			{
				// The driver accepts the connection dialog first and then answers the name prompt
				// that opens from it.
				Assert.Equal(DialogResult.OK, oDlg.ShowDialog());
				oDriver.Done();
			}
			// The name prompt proposed the layer name passed to the constructor.
			Assert.Equal("parcelas", sDefault);
			// The expected name is built from the file and the name typed into the prompt, not the
			// proposed one.
			Assert.Equal(cGmdbFileIO.GetFeatureConnectionName(sMdb, "parcelas2"), oDlg.GetFeatureConnectionName());
			Assert.Equal(sMdb, oDlg.GetFeatureFileName());
			Assert.False(oDlg.GetFeatureReadOnly());

			// Una tabla de puntos: sus columnas se eligen en cGpntFieldsDlg, como hace el diálogo de
			// archivos nuevos con la definición de la capa.
			oDlg = new cDbmsConnectionDlg(eSourceTypes.GpntFile, false);
			// A geometry column "shape" plus four double columns; the fields dialog proposes its
			// choices from these names.
			cFieldsDef oTableDef = new cFieldsDef();
			foreach (string sName in new[] { "shape", "id", "X", "y", "cota" })
				oTableDef.Add(new cFieldDef(sName, sName == "shape" ? ePropertyTypes.Geometry : ePropertyTypes.Double));
			string sConnection = null;
			using (cDriver oDriver = new cDriver(
				On<cDbmsConnectionDlg>(f =>
				{
					Assert.False(Find<TextBox>(f, "txtGmdbFileName").Enabled);
					Find<TextBox>(f, "txtGpntFileName").Text = sPnt;
					Find<Button>(f, "cmdAccept").PerformClick();
				}),
				On<InputTextDlg>(f => { Assert.Equal("Feature_X", f.Controls["txtValue"].Text); f.Controls["txtValue"].Text = "puntos"; ((Button)f.AcceptButton).PerformClick(); }),
				On<cGpntFieldsDlg>(f =>
				{
					// Se proponen la clave (la primera columna de otro nombre), X, Y y ninguna Z.
					Assert.Equal(new object[] { "id", "X", "y", "(ninguna)" },
						new[] { "cboKeyField", "cboFieldX", "cboFieldY", "cboFieldZ" }.Select(s => Find<ComboBox>(f, s).SelectedItem).ToArray());
					// Clearing the X column disables Accept until a column is chosen again.
					Find<ComboBox>(f, "cboFieldX").SelectedIndex = -1;
					Assert.False(Find<Button>(f, "cmdAccept").Enabled);
					Find<ComboBox>(f, "cboFieldX").SelectedItem = "X";
					Find<ComboBox>(f, "cboFieldZ").SelectedItem = "cota";
					Find<Button>(f, "cmdAccept").PerformClick();
				})))
			{
				Assert.Equal(DialogResult.OK, oDlg.ShowDialog());
				// Done comes after this call, so all three steps, including cGpntFieldsDlg, must
				// have run by the time it returns.
				sConnection = oDlg.GetPntFeatureConnectionName(oTableDef);
				oDriver.Done();
			}
			// Key "id", X "X", Y "y" and Z "cota", as chosen in the fields dialog.
			Assert.Equal(cGpntFileIO.GetFeatureConnectionName(sPnt, "puntos", "id", "X", "y", "cota"), sConnection);
			Assert.Equal(sPnt, oDlg.GetFeatureFileName());

			// Abrir de un servidor: sin proveedor que liste sus capas se avisa del error y no se
			// elige ninguna, pero los datos del servidor quedan para la conexión y el próximo diálogo.
			oDlg = new cDbmsConnectionDlg(true);
			using (cDriver oDriver = new cDriver(
				On<cDbmsConnectionDlg>(f =>
				{
					Find<RadioButton>(f, "optDbmsType").Checked = true;
					Assert.True(Find<TextBox>(f, "txtSdeHostName").Enabled);
					Assert.False(Find<TextBox>(f, "txtGmdbFileName").Enabled);
					Find<TextBox>(f, "txtSdeHostName").Text = "servidor";
					Find<TextBox>(f, "txtSdeDatabase").Text = "sig";
					Find<TextBox>(f, "txtSdeUsername").Text = "usuario";
					Find<TextBox>(f, "txtSdePassword").Text = "clave";
					Find<Button>(f, "cmdAccept").PerformClick();
				}),
				new cStep { IsForm = f => f.GetType().Name == "MessageBoxForm" || f is DbmsFeaturesDlg, Act = f => f.Close() }))
			{
				Assert.Equal(DialogResult.OK, oDlg.ShowDialog());
				oDriver.Done();
			}
			// With no layer chosen, the name and file are empty and the connection stays
			// read-only.
			Assert.Equal(string.Empty, oDlg.GetFeatureConnectionName());
			Assert.Equal(string.Empty, oDlg.GetFeatureFileName());
			Assert.True(oDlg.GetFeatureReadOnly());
			// Given a layer name explicitly, the stored server values still build the connection.
			Assert.Equal(cDbmsFileIO.GetFeatureConnectionName("servidor", "sig", "usuario", "clave", "capa"), oDlg.GetFeatureConnectionName("capa"));
			// A new dialog that has never been shown already carries the server data entered in
			// the previous instance.
			oDlg = new cDbmsConnectionDlg(false);
			Assert.Equal("servidor", Find<TextBox>(oDlg, "txtSdeHostName").Text);
			Assert.True(Find<RadioButton>(oDlg, "optDbmsType").Checked);

			// Las capas disponibles habilitan solo su opción.
			oDlg.AvailableSourceTypes = eSourceTypes.GpntFile;
			// Only the point-table option stays enabled after AvailableSourceTypes is set to
			// GpntFile.
			Assert.Equal(new[] { false, true, false },
				new[] { "optGmdbType", "optGpntType", "optDbmsType" }.Select(s => Find<RadioButton>(oDlg, s).Enabled).ToArray());
		}

		[Fact]
		public void PropertySheet_EcfVersionAndJunctionPages_UpdateOnAcceptAndKeepTheObjectsOnCancel()
		{
			// Three pages, one for each object, are shown together in one sheet; the same page
			// objects are reused for the cancel run.
			cEcfConfiguration oEcf = new cEcfConfiguration();
			oEcf.ErrorsHandler.MaxErrorsCount = 20;
			cDbmsVersionInfo oVersion = new cDbmsVersionInfo("parcelas_v1", "Primera");
			cGpcJunction oJunction = new cGpcJunction(new cGeoProcessorCtrl());
			oJunction.Description = "Reparto";
			IPropertyPage[] pPages = { new cEcfConfigurationPage(oEcf), new cDbmsVersionPage(oVersion), new cGpcJunctionPage(oJunction) };
			// Ends with a separator, and the stored directory must equal this string exactly.
			string sDir = m_sFolder + Path.DirectorySeparatorChar;
			DialogResult eResult;
			using (cDriver oDriver = new cDriver(On<cPropertySheet>(f =>
			{
				TabControl tabPages = Find<TabControl>(f, "tabPages");
				// Each tab is selected in turn before the layout check, so every page is checked
				// while it is showing.
				for (int i = 0; i < pPages.Length; i++)
				{
					tabPages.SelectedIndex = i;
					AssertLayout(f);
				}
				// Initialize cargó los objetos en los controles.
				Assert.Equal("20", Find<TextBox>(pPages[0], "txtMaxErrorsCount").Text);
				Assert.Equal("parcelas_v1", Find<TextBox>(pPages[1], "txtSourceName").Text);
				// Right after loading, no page reports changes.
				Assert.All(pPages, p => Assert.False(p.IsDirty()));
				// Selecting the first serializing mode enables the directory box; the assertion
				// after the sheet closes expects SkipSaving.
				Find<ListBox>(pPages[0], "lstSerializingModes").SelectedIndex = 0;
				Assert.True(Find<TextBox>(pPages[0], "txtSerDirectory").Enabled);
				Find<TextBox>(pPages[0], "txtSerDirectory").Text = sDir;
				Find<TextBox>(pPages[0], "txtMaxErrorsCount").Text = "50";
				Find<TextBox>(pPages[1], "txtSourceName").Text = "parcelas_v2";
				Find<TextBox>(pPages[1], "txtDescription").Text = "Segunda";
				Find<TextBox>(pPages[2], "txtDescription").Text = "Nuevo";
				// Every page reports changes once one of its boxes has been edited.
				Assert.All(pPages, p => Assert.True(p.IsDirty()));
				((Button)f.AcceptButton).PerformClick();
			})))
			{
				// The static ShowDialog reports the result through its out parameter.
				cPropertySheet.ShowDialog(pPages, "Propiedades", out eResult);
				oDriver.Done();
			}
			Assert.Equal(DialogResult.OK, eResult);
			Assert.Equal(cEcfConfiguration.cErrorsHandler.eSerializingModes.SkipSaving, oEcf.ErrorsHandler.SerializingMode);
			Assert.Equal(sDir, oEcf.ErrorsHandler.SerializingDirectory);
			Assert.Equal(50, oEcf.ErrorsHandler.MaxErrorsCount);
			// PointFigureSize, which no page edited, is expected to be 2 after accepting.
			Assert.Equal(2f, oEcf.ErrorsHandler.PointFigureSize);
			Assert.Equal(new[] { "parcelas_v2", "Segunda" }, new[] { oVersion.TableName, oVersion.Description });
			Assert.Equal("Nuevo", oJunction.Description);

			// Al cancelar, lo escrito no llega a los objetos.
			using (cDriver oDriver = new cDriver(On<cPropertySheet>(f =>
			{
				// Shown again with the same page objects, the pages hold the values accepted in
				// the first run.
				Assert.Equal("50", Find<TextBox>(pPages[0], "txtMaxErrorsCount").Text);
				Find<TextBox>(pPages[0], "txtMaxErrorsCount").Text = "70";
				Find<TextBox>(pPages[1], "txtSourceName").Text = "otra";
				Find<TextBox>(pPages[2], "txtDescription").Text = "Otro";
				((Button)f.CancelButton).PerformClick();
			})))
			{
				cPropertySheet.ShowDialog(pPages, "Propiedades", out eResult);
				oDriver.Done();
			}
			// After Cancel, the edits typed into the three pages are absent from the objects.
			Assert.Equal(DialogResult.Cancel, eResult);
			Assert.Equal(50, oEcf.ErrorsHandler.MaxErrorsCount);
			Assert.Equal("parcelas_v2", oVersion.TableName);
			Assert.Equal("Nuevo", oJunction.Description);
		}

		[Fact]
		public void ProgressFeaturesAndPointDialogs_ReturnWhatTheirCallersRead()
		{
			using (cGpcProgressDlg oProgress = new cGpcProgressDlg(true, true))
			{
				oProgress.Show();
				AssertLayout(oProgress);
				oProgress.Message = "Leyendo";
				oProgress.Message += " elementos";
				// A value above 100 is clamped: 150 reads back as 100.
				oProgress.PercentDone = 150;
				Assert.Equal(100, oProgress.PercentDone);
				oProgress.PercentDone = 40;
				// The progress bar and the label mirror the dialog's properties.
				Assert.Equal(40, Find<ProgressBar>(oProgress, "prgPercent").Value);
				Assert.Equal("Leyendo elementos", Find<Label>(oProgress, "lblMessage").Text);
			}

			// Las versiones cuelgan de su tabla, que no es elegible.
			DbmsFeaturesDlg oFeatures = new DbmsFeaturesDlg(null);
			oFeatures.Message.Text = "Elija la capa";
			// The two "parcelas/" entries share a parent node "parcelas"; the lookup by path
			// ignores case, as the upper-case query shows.
			oFeatures.AddItems(new[] { "parcelas/v1", "calles", "parcelas/v2" }, true);
			Assert.NotNull(oFeatures.GetTreeNode("PARCELAS/V2"));
			Assert.Null(oFeatures.GetTreeNode("parcelas/v3"));
			using (cDriver oDriver = new cDriver(On<DbmsFeaturesDlg>(f =>
			{
				AssertLayout(f);
				TreeView tvwItems = Find<TreeView>(f, "tvwItems");
				tvwItems.SelectedNode = f.GetTreeNode("parcelas");
				// With the table node selected, there is either no Accept button or it is
				// disabled.
				Assert.False(f.AcceptButton is Button && ((Button)f.AcceptButton).Enabled);
				tvwItems.SelectedNode = f.GetTreeNode("parcelas/v2");
				((Button)f.AcceptButton).PerformClick();
			})))
			{
				Assert.Equal(DialogResult.OK, oFeatures.ShowDialog());
				oDriver.Done();
			}
			// Selected returns the full path of the chosen version node.
			Assert.Equal("parcelas/v2", oFeatures.Selected);

			// El punto se edita con punto o coma decimal; Aceptar pide números en las cajas visibles.
			tPoint3D oPoint = new tPoint3D(1, 2, 3);
			using (cDriver oDriver = new cDriver(
				On<PointDlg>(f =>
				{
					AssertLayout(f);
					// The boxes start with the coordinates of the point passed in.
					Assert.Equal(new[] { "1", "2", "3" }, new[] { "txtX", "txtY", "txtZ" }.Select(s => f.Controls[s].Text).ToArray());
					f.Controls["txtX"].Text = "10.5";
					// The comma decimal is accepted and read as -2.25.
					f.Controls["txtY"].Text = "-2,25";
					// A non-numeric Z disables Accept until it becomes a number.
					f.Controls["txtZ"].Text = "z";
					Assert.False(((Button)f.AcceptButton).Enabled);
					f.Controls["txtZ"].Text = "7";
					((Button)f.AcceptButton).PerformClick();
				}),
				On<PointDlg>(f => { Assert.False(f.Controls["txtZ"].Visible); f.Controls["txtX"].Text = "0"; ((Button)f.AcceptButton).PerformClick(); }),
				On<PointDlg>(f => { f.Controls["txtX"].Text = "99"; ((Button)f.CancelButton).PerformClick(); })))
			{
				// Each InputPoint call opens its own PointDlg, and the three steps are consumed in
				// that order.
				Assert.Equal(DialogResult.OK, PointDlg.InputPoint("Origen:", true, ref oPoint));
				Assert.Equal(new tPoint3D(10.5, -2.25, 7), oPoint);
				// Sin Z, la z del punto se conserva.
				Assert.Equal(DialogResult.OK, PointDlg.InputPoint(string.Empty, false, ref oPoint));
				Assert.Equal(new tPoint3D(0, -2.25, 7), oPoint);
				// Cancel leaves the point untouched even though 99 was typed into X.
				Assert.Equal(DialogResult.Cancel, PointDlg.InputPoint(string.Empty, true, ref oPoint));
				Assert.Equal(new tPoint3D(0, -2.25, 7), oPoint);
				oDriver.Done();
			}
		}

		[Fact]
		public void ComboBoxColumn_ShowsLabelsEditsThroughItsComboCommitsAndAborts()
		{
			// Lookup table from code to label that the combo column uses.
			DataTable oTypes = new DataTable("Tipos");
			oTypes.Columns.Add("Type", typeof(int));
			oTypes.Columns.Add("Description", typeof(string));
			oTypes.Rows.Add(1, "Entero");
			oTypes.Rows.Add(2, "Real");
			oTypes.Rows.Add(3, "Texto");
			DataTable oFields = new DataTable("Campos");
			oFields.Columns.Add("Name", typeof(string));
			oFields.Columns.Add("Type", typeof(int));
			oFields.Rows.Add("id", 1);
			oFields.Rows.Add("altura", 2);
			// Code 9 has no label in the lookup table.
			oFields.Rows.Add("nota", 9);
			oFields.AcceptChanges();

			// Built from the lookup table, its display column "Description" and its value column
			// "Type".
			DataGridComboBoxColumn oColumn = new DataGridComboBoxColumn(oTypes, "Description", "Type");
			oColumn.MappingName = "Type";
			oColumn.HeaderText = "Tipo";
			DataGridTableStyle oStyle = new DataGridTableStyle();
			oStyle.MappingName = "Campos";
			DataGridTextBoxColumn oNameColumn = new DataGridTextBoxColumn();
			oNameColumn.MappingName = "Name";
			oStyle.GridColumnStyles.Add(oNameColumn);
			oStyle.GridColumnStyles.Add(oColumn);
			DataGrid oGrid = new DataGrid();
			oGrid.Dock = DockStyle.Fill;
			oGrid.TableStyles.Add(oStyle);
			oGrid.DataSource = oFields;
			using (Form oForm = new Form())
			{
				oForm.Controls.Add(oGrid);
				oForm.Show();
				// The grid's currency manager for oFields, which GetColumnTextAtRow needs to reach
				// each row.
				CurrencyManager oManager = (CurrencyManager)oForm.BindingContext[oFields];
				// La celda muestra la etiqueta de su código (o el código si no tiene).
				Assert.Equal(new object[] { "Entero", "Real", 9 }, Enumerable.Range(0, 3).Select(i => oColumn.GetColumnTextAtRow(oManager, i)).ToArray());

				// The editing combo is hosted as a child of the grid, and there must be exactly
				// one.
				ComboBox oCombo = oGrid.Controls.OfType<DataGridComboBox>().Single();
				int iWrites = 0;
				// Counts every column change on the field table, to show that opening the editor
				// writes nothing.
				oFields.ColumnChanged += delegate { iWrites++; };
				// Row 1 ("altura", code 2), column 1, which is the Type column.
				oGrid.CurrentCell = new DataGridCell(1, 1);
				Assert.True(oCombo.Visible);
				Assert.Equal("Real", oCombo.Text);
				// Abrir la edición no escribe en la fila; elegir otra entrada sí, y abortar la deja
				// como estaba.
				Assert.Equal(0, iWrites);
				// Choosing value 3 writes it to the row immediately.
				oCombo.SelectedValue = 3;
				Assert.Equal(3, oFields.Rows[1]["Type"]);
				// Ending the edit with abort set hides the combo and puts code 2 back.
				oGrid.EndEdit(oColumn, 1, true);
				Assert.False(oCombo.Visible);
				Assert.Equal(2, oFields.Rows[1]["Type"]);

				// Elegir y pasar a otra celda guarda el código.
				oGrid.CurrentCell = new DataGridCell(0, 0);
				// Leaving the cell and coming back reopens the editor.
				oGrid.CurrentCell = new DataGridCell(1, 1);
				oCombo.SelectedValue = 3;
				// Leaving the cell after a choice keeps the new code.
				oGrid.CurrentCell = new DataGridCell(0, 0);
				Assert.Equal(3, oFields.Rows[1]["Type"]);
				Assert.Equal("Texto", oColumn.GetColumnTextAtRow(oManager, 1));

				// Las columnas de consulta se eligen por sus nombres, no por su orden.
				DataTable oSwapped = new DataTable("Tipos");
				oSwapped.Columns.Add("Description", typeof(string));
				oSwapped.Columns.Add("Type", typeof(int));
				oSwapped.Rows.Add("Texto", 3);
				// The new lookup table lists Description first; the column still finds its display
				// and value columns by name.
				oColumn.DataSource = oSwapped;
				Assert.Equal("Texto", oColumn.GetColumnTextAtRow(oManager, 1));
			}
		}

		/// <summary>Propiedades con los conversores de la librería, como las muestra un PropertyGrid.</summary>
		private class cSample
		{
			/// <summary>
			/// Each property uses a library converter, so the grid shows and edits it as a single
			/// line of text.
			/// </summary>
			[TypeConverter(typeof(c3DPointTypeConverter))]
			public tPoint3D Origin { get; set; }
			[TypeConverter(typeof(cExtentTypeConverter))]
			public cExtent Extent { get; set; }
			[TypeConverter(typeof(cPropertyArrTypeConverter))]
			public cProperty[] Properties { get; set; }
		}

		private static Dictionary<string, GridItem> GridItems(PropertyGrid oGrid)
		{
			// Climbs from the selected item to the root; the rows are then keyed by their labels,
			// and duplicate labels would throw.
			GridItem oRoot = oGrid.SelectedGridItem;
			while (oRoot.Parent != null) oRoot = oRoot.Parent;
			// Las filas del objeto, directas o bajo su categoría.
			return oRoot.GridItems.Cast<GridItem>()
				.SelectMany(o => o.GridItemType == GridItemType.Category ? o.GridItems.Cast<GridItem>() : new[] { o })
				.ToDictionary(o => o.Label);
		}

		/// <summary>Lo que hace la rejilla al aceptar un texto escrito en la fila.</summary>
		private static void Edit(GridItem oItem, object oComponent, string sText)
		{
			// Mirrors the grid's commit: the descriptor's converter parses the text, using the
			// grid item as context, and sets the value on the component. Parse errors reach the
			// caller, as the "10 20" case shows.
			PropertyDescriptor oDescriptor = oItem.PropertyDescriptor;
			oDescriptor.SetValue(oComponent, oDescriptor.Converter.ConvertFromString((ITypeDescriptorContext)oItem, sText));
		}

		private static string Text(GridItem oItem)
		{
			// The text the grid would display for the current value, produced by the same
			// converter.
			return oItem.PropertyDescriptor.Converter.ConvertToString((ITypeDescriptorContext)oItem, oItem.Value);
		}

		[Fact]
		public void PropertyGrid_ShowsAndEditsElementPropertiesPointsExtentsAndPropertyArraysAsText()
		{
			cElement oElement = new cElement();
			oElement.pProperties = new cProperty[] {
				new cProperty("nombre", ePropertyTypes.String, "Río"), new cProperty("altura", ePropertyTypes.Double, 1234.5),
				new cProperty("codigo", ePropertyTypes.Integer, 12000), new cProperty("visible", ePropertyTypes.Boolean, true),
				new cProperty("cotas", ePropertyTypes.IntegerP, new[] { 3, 5 }) };
			// Wraps the element so the grid shows one row per element property, labelled with the
			// property names.
			cElementPropertyTabComponent oComponent = new cElementPropertyTabComponent(null, oElement);
			using (Form oForm = new Form())
			{
				PropertyGrid oGrid = new PropertyGrid();
				oGrid.Dock = DockStyle.Fill;
				oForm.Controls.Add(oGrid);
				oForm.Show();

				oGrid.SelectedObject = oComponent;
				Dictionary<string, GridItem> pItems = GridItems(oGrid);
				// Only the element's property names appear, sorted here because the grid's order
				// is not asserted.
				Assert.Equal(new[] { "altura", "codigo", "cotas", "nombre", "visible" }, pItems.Keys.OrderBy(s => s).ToArray());
				// Cada valor vuelve del texto que muestra la rejilla, también con coma decimal.
				System.Globalization.CultureInfo oCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				try
				{
					// The empty name gives the invariant culture, and es-ES uses a comma as its
					// decimal separator. In both cultures, each value must come back unchanged
					// from its own displayed text, for example 1234.5 for "altura".
					foreach (string sCulture in new[] { "", "es-ES" })
					{
						System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sCulture);
						foreach (cProperty oProperty in oElement.pProperties)
						{
							object oValue = oProperty.Value;
							Edit(pItems[oProperty.Name], oComponent, Text(pItems[oProperty.Name]));
							Assert.Equal(oValue, oProperty.Value);
						}
					}
				}
				finally
				{
					// Restores the thread culture so later tests are unaffected.
					System.Threading.Thread.CurrentThread.CurrentCulture = oCulture;
				}
				Edit(pItems["altura"], oComponent, "17.25");
				Edit(pItems["codigo"], oComponent, "15");
				// Only "altura" and "codigo" changed, to the double 17.25 and the int 15.
				Assert.Equal(new object[] { "Río", 17.25, 15, true, new[] { 3, 5 } }, oElement.pProperties.Select(p => p.Value).ToArray());

				cSample oSample = new cSample { Origin = new tPoint3D(1, 2.5, -3), Extent = new cExtent(), Properties = oElement.pProperties };
				oGrid.SelectedObject = oSample;
				pItems = GridItems(oGrid);
				// A point is shown as its three coordinates separated by spaces.
				Assert.Equal("1 2.5 -3", Text(pItems["Origin"]));
				Edit(pItems["Origin"], oSample, "10 20.5 30");
				Assert.Equal(new tPoint3D(10, 20.5, 30), oSample.Origin);
				// Two coordinates are rejected with ArgumentException.
				Assert.Throws<ArgumentException>(() => Edit(pItems["Origin"], oSample, "10 20"));
				// The extent takes six numbers; the fifth, 20, lands in yHigh.
				Edit(pItems["Extent"], oSample, "0 0 0 10 20 5");
				Assert.Equal("0 0 0 10 20 5", Text(pItems["Extent"]));
				Assert.Equal(20, oSample.Extent.yHigh);
				// La lista de propiedades se muestra ordenada por nombre, una por línea.
				Assert.Equal(string.Join("", new[] { "altura: 17.25", "codigo: 15", "cotas: 3" + Environment.NewLine + "5" + Environment.NewLine, "nombre: Río", "visible: True" }.Select(s => s + Environment.NewLine)),
					Text(pItems["Properties"]));
			}
		}

		/// <summary>Un shapefile de puntos con los campos nombre y valor.</summary>
		private string WritePoints(string sName, params string[] pNames)
		{
			// Point i is placed at (i, 2i, 0), and its "valor" is i + 1, so names "a", "b", "c"
			// get 1, 2, 3.
			string sPath = Path.Combine(m_sFolder, sName + ".shp");
			using (cShpFileIO oShp = new cShpFileIO())
			{
				// The file is written as features are appended and completed when oShp is
				// disposed, before the path is returned.
				Assert.True(oShp.Create(sPath, eShapeFileType.Point));
				oShp.AddField("nombre", ePropertyTypes.String, 20, 0);
				oShp.AddField("valor", ePropertyTypes.Integer, 9, 0);
				for (int i = 0; i < pNames.Length; i++)
				{
					cElement oElement = new cElement();
					oElement.Type = eGeometryTypes.Point;
					oElement.Geometry.Add(new[] { new tPoint3D(i, 2 * i, 0) }, true);
					oElement.pProperties = new[] { new cProperty("nombre", ePropertyTypes.String, pNames[i]), new cProperty("valor", ePropertyTypes.Integer, i + 1) };
					oShp.AppendElement(oElement, null);
				}
			}
			return sPath;
		}

		private static void DoubleClick(Control oControl)
		{
			// Raises DoubleClick without a mouse by invoking the protected OnDoubleClick through
			// reflection; invoking the base method dispatches virtually, so any override runs.
			typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(oControl, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void FactoryDialog_ChoosesFormatGeometryAndAttributes_AndTheFileIsCreatedFromWhatItReturns()
		{
			// A seed shapefile with the two fields and no features.
			string sSeed = WritePoints("semilla");
			string sOutput = Path.Combine(m_sFolder, "salida.shp");
			string sSourceName;
			IGisRecordset oRecordsetDef;
			Hashtable oUserParameters;
			using (cShpFileIO oSeed = new cShpFileIO())
			{
				Assert.True(oSeed.Open(sSeed, true));
				using (cDriver oDriver = new cDriver(
					On<cGisFileFactoryDlg>(f =>
					{
						AssertLayout(f);
						// El formato y los atributos de la semilla vienen elegidos.
						Assert.Equal(eSourceTypes.ShapeFile, Find<ListView>(f, "lstFormats").SelectedItems[0].Tag);
						DataGrid oDataGrid = Find<DataGrid>(f, "oDataGrid");
						DataTable oFieldTable = ((DataSet)oDataGrid.DataSource).Tables[oDataGrid.DataMember];
						// The field table starts with "Feature" and "mslink" ahead of the seed's
						// own fields.
						Assert.Equal(new object[] { "Feature", "mslink", "nombre", "valor" }, oFieldTable.Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
						// Adds a Double field with width 12.
						oFieldTable.Rows.Add("altura", (int)ePropertyTypes.Double, 12);
						// Geometry type index 2 with 3D checked; the shape type checked after the
						// dialogs close expects PolygonZ.
						Find<ListBox>(f, "lstGeometryTypes").SelectedIndex = 2;
						Find<CheckBox>(f, "chkGeometry3D").Checked = true;
						DataGrid oDataParameters = Find<DataGrid>(f, "oDataParameters");
						((DataSet)oDataParameters.DataSource).Tables[oDataParameters.DataMember].Rows.Add("IgnoreCMPX", "1");
						((Button)f.AcceptButton).PerformClick();
					}),
					On("DialogForm", f => SaveAs(f, sOutput))))
				{
					// The call opens the factory dialog and then the save dialog; the Precision
					// parameter passed in comes back merged with IgnoreCMPX.
					bool bCreated = cGisFile.GetConnectionFactory(sSeed, oSeed, new Hashtable { { "Precision", "1000" } }, false,
						out sSourceName, out oRecordsetDef, out oUserParameters);
					oDriver.Done();
					Assert.True(bCreated);
				}
			}
			Assert.Equal(sOutput, sSourceName);
			Assert.Equal(new[] { "IgnoreCMPX", "Precision" }, oUserParameters.Keys.Cast<string>().OrderBy(s => s).ToArray());
			Assert.Equal(eShapeFileType.PolygonZ, oRecordsetDef.GetShapeType());

			cGisFile oFile = new cGisFile();
			// The file is created only from what the dialog returned, which checks that the
			// returned definition is complete.
			Assert.True(oFile.Create(sSourceName, oRecordsetDef, oUserParameters));
			oFile.Close();
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Open(sOutput, true));
				Assert.Equal(eShapeFileType.PolygonZ, oShp.GetShapeType());
				// Intersect keeps the order of the file's field list, so the three fields must
				// exist and appear in this relative order.
				Assert.Equal(new[] { "nombre", "valor", "altura" }, oShp.GetTableDef().GetFieldNames().Intersect(new[] { "nombre", "valor", "altura" }).ToArray());
			}
		}

		[Fact]
		public void FactoryDialog_DrawingFormatsGetOnePolygonAndOneLineSample_ClosedIn3D()
		{
			// Shown without ShowDialog, so no driver is needed and the test reads the dialog's
			// state directly.
			using (cGisFileFactoryDlg oDlg = new cGisFileFactoryDlg())
			{
				oDlg.Show();
				ListView lstFormats = Find<ListView>(oDlg, "lstFormats");
				lstFormats.SelectedItems.Clear();
				// Selects only the format whose list icon has index 1.
				lstFormats.Items.Cast<ListViewItem>().First(o => o.ImageIndex == 1).Selected = true;
				Find<CheckBox>(oDlg, "chkGeometry3D").Checked = true;
				// The definition reflects the current selections, which hold two sample elements.
				IGisRecordset oDef = oDlg.OutputRecordsetDef;
				Assert.Equal(2, oDef.GetRecordCount());
				cElement[] pSamples = Enumerable.Range(0, 2).Select(i => { cElement o = new cElement(); Assert.True(oDef.GetElement(i, o, true)); return o; }).ToArray();
				Assert.Equal(new[] { eGeometryTypes.Polygon, eGeometryTypes.Line }, pSamples.Select(o => o.Type).ToArray());
				tPoint3D[] pRing = pSamples[0].Geometry.pPoints;
				// The polygon sample's ring is closed, so its first and last points are equal.
				Assert.Equal(pRing[0], pRing[pRing.Length - 1]);
				// With 3D checked, the third vertex has z 100.
				Assert.Equal(100, pRing[2].z);
			}
		}

		[Fact]
		public void SqlBuilderAndFilterDialog_BuildAWhereTheFilterAcceptsAndSearchWithIt()
		{
			// Three points: "a", "b", "c" with valor 1, 2, 3.
			string sPath = WritePoints("puntos", "a", "b", "c");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(sPath, true, false));
			try
			{
				cGeoSQLBuilderDlg oBuilder = new cGeoSQLBuilderDlg("puntos", oFile.Recordset, string.Empty, null);
				using (cDriver oDriver = new cDriver(On<cGeoSQLBuilderDlg>(f =>
				{
					AssertLayout(f);
					ListBox lstFields = Find<ListBox>(f, "lstFields");
					lstFields.SelectedItem = "nombre";
					// Double-clicking the selected field puts its name into the expression.
					DoubleClick(lstFields);
					// The first operator button appends the "=" seen in the final expression.
					Find<Button>(f, "cmdOperator0").PerformClick();
					// Lists the field's values, quoted as string literals.
					Find<Button>(f, "cmdValues").PerformClick();
					ListBox lstValues = Find<ListBox>(f, "lstValues");
					Assert.Equal(new[] { "'a'", "'b'", "'c'" }, lstValues.Items.Cast<string>().OrderBy(s => s).ToArray());
					lstValues.SelectedItem = "'b'";
					DoubleClick(lstValues);
					((Button)f.AcceptButton).PerformClick();
				})))
				{
					Assert.Equal(DialogResult.OK, oBuilder.ShowDialog());
					oDriver.Done();
				}
				// The expression assembled from field, operator and value.
				Assert.Equal("nombre = 'b'", oBuilder.GetSQLWhere());
				// The built WHERE works with the file's own Search and finds only "b".
				Assert.Equal(new object[] { "b" }, oFile.Search(oBuilder.GetSQLWhere()).Cast<cElement>().Select(o => o.GetProperty("nombre").Value).ToArray());

				// El diálogo de filtro del archivo busca con lo escrito y entrega lo encontrado.
				cElements oSearched = null;
				// The callback stores the elements of each search so the test can read them.
				cGeoSQLFilterDlg oFilter = oFile.GetFilterDlg(-9999, (o, pElements) => oSearched = pElements);
				// Without arguments, GetFilterDlg returns the same instance it created before.
				Assert.Same(oFilter, oFile.GetFilterDlg());
				oFilter.Show();
				AssertLayout(oFilter);
				Find<TextBox>(oFilter, "txtWhere").Text = "valor > 1";
				Find<Button>(oFilter, "cmdSearch").PerformClick();
				// "valor > 1" matches points 2 and 3, which are "b" and "c".
				Assert.Equal(new object[] { "b", "c" }, oSearched.Cast<cElement>().Select(o => o.GetProperty("nombre").Value).OrderBy(o => o).ToArray());
				Assert.Equal("2 elementos encontrados", Find<Label>(oFilter, "lblStatus").Text);
				// Close hides the filter dialog, and the file still reports having one.
				Find<Button>(oFilter, "cmdClose").PerformClick();
				Assert.False(oFilter.Visible);
				Assert.True(oFile.HasFilterDlg());
			}
			finally
			{
				// Runs even when an assertion fails, so the file is closed before Dispose deletes
				// the folder.
				oFile.Close();
			}
		}
	}
}
