/*
 * Drives the Windows Forms dialogs modally and closes them from a timer. CloseModal is armed
 * before each blocking call; its timer finds the visible form of the given type, lets the test
 * fill in its controls, and clicks the accept or cancel button. The tests check the order of calls
 * a property sheet makes on its pages, the text an input dialog returns, the columns of the typed
 * Dataset tables, and how a junction's property page writes its description and filters back into
 * the junction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using LORVETEC.Forms;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using Xunit;

namespace LORVETEC.Tests
{
	public class DialogsTests
	{
		/// <summary>Página que anota las llamadas que recibe.</summary>
		private class cLogPage : IPropertyPage
		{
			/// <summary>
			/// Calls are recorded in order. Initialize records whether Parent is still null at that
			/// moment, so the expected "Initialize:True" shows that the page is initialized before
			/// the sheet takes it as a child.
			/// </summary>
			public List<string> Calls = new List<string>();
			public override string GetTitle() { return "Prueba"; }
			public override bool IsDirty() { return false; }
			public override void Initialize() { Calls.Add("Initialize:" + (this.Parent == null)); }
			public override void UpdateData() { Calls.Add("UpdateData"); }
			public override void CancelData() { Calls.Add("CancelData"); }
			public override bool HandleObject(object o) { return false; }
		}

		/// <summary>
		/// Cuando se abra el diálogo modal de tipo T, le aplica fnAct y pulsa su botón de aceptar o el
		/// de cancelar.
		/// </summary>
		private static void CloseModal<T>(bool bAccept, Action<T> fnAct = null) where T : Form
		{
			// The timer has to be started before the modal call, because ShowDialog blocks the
			// test thread. A Windows Forms timer ticks through the message loop that the modal
			// dialog keeps running, so its handler still gets to run.
			Timer oTimer = new Timer();
			oTimer.Interval = 50;
			oTimer.Tick += delegate
			{
				foreach (Form oForm in Application.OpenForms)
				{
					// Until a visible form of type T is open, each tick just looks again 50 ms
					// later.
					if (oForm is T && oForm.Visible)
					{
						// The timer is stopped and freed before anything else, so one call to
						// CloseModal closes exactly one dialog; each dialog in a test arms its
						// own.
						oTimer.Stop();
						oTimer.Dispose();
						if (fnAct != null) fnAct((T)oForm);
						((Button)(bAccept ? oForm.AcceptButton : oForm.CancelButton)).PerformClick();
						return;
					}
				}
			};
			oTimer.Start();
		}

		[Fact]
		public void PropertySheet_InitializesPagesThenUpdatesOnAcceptOrCancelsAndKeepsThem()
		{
			cLogPage oPage = new cLogPage();
			DialogResult eResult;

			// Arm the closer first; the next line blocks until the timer clicks OK.
			CloseModal<cPropertySheet>(true);
			cPropertySheet.ShowDialog(new IPropertyPage[] { oPage }, "Hoja", out eResult);
			Assert.Equal(DialogResult.OK, eResult);
			// On accept, the page is initialized first and then told to keep its data.
			Assert.Equal(new[] { "Initialize:True", "UpdateData" }, oPage.Calls);
			// La página sigue viva y suelta, para mostrarla otra vez.
			Assert.False(oPage.IsDisposed);
			Assert.Null(oPage.Parent);

			// The same page object is reused, which works only because the first sheet left it
			// undisposed and without a parent; clearing the log lets the second run be compared on
			// its own.
			oPage.Calls.Clear();
			CloseModal<cPropertySheet>(false);
			cPropertySheet.ShowDialog(new IPropertyPage[] { oPage }, string.Empty, out eResult);
			Assert.Equal(DialogResult.Cancel, eResult);
			// On cancel, CancelData takes the place of UpdateData after the same Initialize.
			Assert.Equal(new[] { "Initialize:True", "CancelData" }, oPage.Calls);
		}

		[Fact]
		public void InputText_ReturnsTheTypedTextOrNullOnCancel()
		{
			// The action types into txtValue before the click, so the returned text is the typed
			// one rather than the "Feature_X" passed in.
			CloseModal<InputTextDlg>(true, f => f.Controls["txtValue"].Text = "capa_2");
			Assert.Equal("capa_2", InputTextDlg.InputText("Nombre:", "Título", "Feature_X"));

			CloseModal<InputTextDlg>(false, f => f.Controls["txtValue"].Text = "otra");
			// After a cancel the result is null, even though text was typed.
			Assert.Null(InputTextDlg.InputText("Nombre:", "Título", "Feature_X"));
		}

		[Fact]
		public void Dataset_TablesHaveTheColumnsTheFactoryDialogReadsAndWrites()
		{
			Dataset oDataset = new Dataset();
			// The typed table properties and lookup by table name must give the very same objects.
			Assert.Same(oDataset.cFieldDef, oDataset.Tables["cFieldDef"]);
			Assert.Same(oDataset.cParameterDef, oDataset.Tables["cParameterDef"]);

			// A cFieldDef row holds name, type (stored as an int) and size, in that order.
			oDataset.cFieldDef.Rows.Add(new object[] { "altura", (int)ePropertyTypes.Double, 12 });
			DataRowAdd(oDataset.cFieldDef, "nombre");
			object[] pItems = oDataset.cFieldDef.Rows[0].ItemArray;
			Assert.Equal(3, pItems.Length);
			Assert.Equal(ePropertyTypes.Double, (ePropertyTypes)pItems[1]);
			Assert.Equal(12, (int)pItems[2]);
			// Una fila sin tipo es de texto, y el tipo se sigue leyendo como ePropertyTypes.
			Assert.Equal(ePropertyTypes.Text, (ePropertyTypes)oDataset.cFieldDef.Rows[1].ItemArray[1]);

			oDataset.cParameterDef.Rows.Add(new object[] { "Precision", "1000" });
			Assert.Equal(new object[] { "Precision", "1000" }, oDataset.cParameterDef.Rows[0].ItemArray);
		}

		/// <summary>
		/// Adds a row with only the Name column set, leaving the other columns at their defaults.
		/// </summary>
		private static void DataRowAdd(System.Data.DataTable oTable, string sName)
		{
			System.Data.DataRow oRow = oTable.NewRow();
			oRow["Name"] = sName;
			oTable.Rows.Add(oRow);
		}

		[Fact]
		public void JunctionPage_EditsDescriptionAndOneFilterPerBranchInPlace()
		{
			cGeoProcessorCtrl oCtrl = new cGeoProcessorCtrl();
			cGpcJunction oJunction = new cGpcJunction(oCtrl);
			oJunction.Description = "Reparto";
			oJunction.RightLinks.Add(new cGpcLink(oCtrl));
			oJunction.RightLinks.Add(new cGpcLink(oCtrl));
			oJunction.Filters.Add("tipo = 1");
			// The list instance is kept so the test can later check that the page edits it in
			// place rather than replacing it.
			ArrayList pFilters = oJunction.Filters;

			cGpcJunctionPage oPage = new cGpcJunctionPage(oJunction);
			oPage.Initialize();
			DataGridView grdFilters = (DataGridView)oPage.Controls["grdFilters"];
			// Two right links give two grid rows, even though only one filter is set; the page has
			// to pad the rows to match the branches.
			Assert.Equal(2, grdFilters.Rows.Count);
			Assert.False(oPage.IsDirty());

			// Column 1 of the grid holds the filter text of each branch.
			grdFilters.Rows[0].Cells[1].Value = "tipo = 2";
			oPage.Controls["txtDescription"].Text = "Nuevo";
			Assert.True(oPage.IsDirty());
			// UpdateData writes the grid and the description box back into the junction.
			oPage.UpdateData();
			// La fila vacía del final no deja filtro; la lista es la misma.
			Assert.Same(pFilters, oJunction.Filters);
			Assert.Equal(new object[] { "tipo = 2" }, oJunction.Filters.ToArray());
			Assert.Equal("Nuevo", oJunction.Description);
			// The page accepts the very junction it was built for.
			Assert.True(oPage.HandleObject(oJunction));
		}
	}
}
